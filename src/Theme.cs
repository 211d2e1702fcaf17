/*
 * Static helpers that build the installer's WPF visuals: frozen brushes, styled text blocks, path
 * icons, themed buttons and property animations. Init must run before the other helpers are used.
 * It fills Font, Logo, Styles and Still: Text and its callers read Font, Button reads Styles, and
 * Animate reads Still. Styles is parsed from the StyleXaml markup at the end of the class, and
 * SetKind pairs each button's brushes with a Tag value that the PadButton template's triggers
 * react to.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IcePadSetup
{
  // The installer's visual language.
  internal static class Theme
  {
    /// <summary>
    /// These brushes are created through Hex when the class is first used, so they are frozen and
    /// can be shared by any element. IceGradient casts Ice and Indigo back to SolidColorBrush to
    /// read their colors.
    /// </summary>
    public static readonly Brush Text1  = Hex("#EDF3FC");
    public static readonly Brush Text2  = Hex("#B9C6D9");
    public static readonly Brush Text3  = Hex("#8A96A8");
    public static readonly Brush Ice    = Hex("#86D9F1");
    public static readonly Brush Indigo = Hex("#A5B4FC");
    public static readonly Brush Navy   = Hex("#03081E");
    public static readonly Brush Error  = Hex("#FFB9C5");

    /// <summary>
    /// These stay null or false until Init runs. Logo also stays null when logo.png is absent, so
    /// callers must handle a missing image.
    /// </summary>
    public static FontFamily Font;
    public static BitmapSource Logo;
    public static ResourceDictionary Styles;
    public static bool Still;

    public static void Init()
    {
      string root = AppDomain.CurrentDomain.BaseDirectory;
      // The trailing separator makes the Uri name a folder, so "./#Manrope" resolves inside it.
      // Segoe UI after the comma is the fallback when Manrope is not found there.
      string fonts = System.IO.Path.Combine(root, "fonts") + System.IO.Path.DirectorySeparatorChar;
      Font = Directory.Exists(fonts)
        ? new FontFamily(new Uri(fonts), "./#Manrope, Segoe UI")
        : new FontFamily("Segoe UI");

      string logo = System.IO.Path.Combine(root, "logo.png");
      if (File.Exists(logo))
      {
        BitmapImage bi = new BitmapImage();
        bi.BeginInit();
        bi.UriSource = new Uri(logo);
        // OnLoad decodes the whole file during EndInit, so the file is not held open afterwards.
        // Freezing makes the bitmap read-only and shareable.
        bi.CacheOption = BitmapCacheOption.OnLoad;
        bi.EndInit();
        bi.Freeze();
        Logo = bi;
      }

      // Parsing throws if the markup is invalid. FocusRing must stay above PadButton, because
      // StaticResource resolves only keys defined earlier in the dictionary.
      Styles = (ResourceDictionary)XamlReader.Parse(StyleXaml);
      // Still is true when Windows has client-area animation turned off. Animate then jumps
      // straight to the final value.
      Still = !SystemParameters.ClientAreaAnimation;
    }

    public static SolidColorBrush Hex(string hex)
    {
      // A string the converter cannot read, such as "#GG0000", throws instead of returning a
      // default color.
      SolidColorBrush b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
      b.Freeze();
      return b;
    }

    public static SolidColorBrush White(double alpha)
    {
      // Example: White(0.05) gives alpha round(12.75) = 13, and White(0.13) gives round(33.15) =
      // 33.
      return Rgba(255, 255, 255, alpha);
    }

    public static SolidColorBrush Rgba(byte r, byte g, byte b, double a)
    {
      // The alpha argument a maps 0..1 onto 0..255. Values outside that range do not fit in a
      // byte.
      SolidColorBrush br = new SolidColorBrush(
        Color.FromArgb((byte)Math.Round(a * 255), r, g, b));
      br.Freeze();
      return br;
    }

    public static LinearGradientBrush IceGradient()
    {
      // An angle of 0 runs the gradient horizontally, from Ice on the left to Indigo on the right.
      LinearGradientBrush b = new LinearGradientBrush(
        ((SolidColorBrush)Ice).Color, ((SolidColorBrush)Indigo).Color, 0);
      b.Freeze();
      return b;
    }

    public static TextBlock Text(string s, double size, FontWeight weight, Brush color)
    {
      return new TextBlock
      {
        Text = s,
        FontFamily = Font,
        FontSize = size,
        FontWeight = weight,
        Foreground = color,
        TextWrapping = TextWrapping.Wrap
      };
    }

    public static TextBlock Para(string s)
    {
      TextBlock t = Text(s, 14, FontWeights.Normal, Text2);
      // With BlockLineHeight, every line is exactly 22.4 units tall (1.6 × the 14-unit size),
      // whatever the font's own metrics are.
      t.LineHeight = 22.4;
      t.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
      return t;
    }

    // Small uppercase eyebrow label. The tracking comes from inserting a hair
    // space between the glyphs; the automation name keeps the original text.
    public static TextBlock Eyebrow(string s, Brush color)
    {
      StringBuilder sb = new StringBuilder();
      // Uppercasing uses Localization.Culture rather than the thread culture, so culture-specific
      // casing follows that setting.
      string caps = s.ToUpper(Localization.Culture);
      for (int i = 0; i < caps.Length; i++)
      {
        sb.Append(caps[i]);
        // The space goes only between characters, so "ok" becomes O, hair space, K with nothing
        // trailing. An empty string yields empty text.
        if (i < caps.Length - 1) sb.Append('\u200A');
      }
      TextBlock t = Text(sb.ToString(), 11.5, FontWeights.Bold, color);
      AutomationProperties.SetName(t, s);
      return t;
    }

    // Inline symbol drawn from path data on a 24-unit grid, scaled to size.
    public static Viewbox Icon(string data, double size, Brush color, double stroke)
    {
      System.Windows.Shapes.Path p = new System.Windows.Shapes.Path();
      // Invalid path markup makes Geometry.Parse throw.
      p.Data = Geometry.Parse(data);
      p.Stroke = color;
      p.StrokeThickness = stroke;
      p.StrokeStartLineCap = PenLineCap.Round;
      p.StrokeEndLineCap = PenLineCap.Round;
      p.StrokeLineJoin = PenLineJoin.Round;
      // The fixed 24×24 canvas gives the Viewbox a known extent to scale uniformly. At size 18
      // everything shrinks by 0.75, including the stroke, so a stroke of 2 draws 1.5 wide.
      Canvas cv = new Canvas();
      cv.Width = 24;
      cv.Height = 24;
      cv.Children.Add(p);
      return new Viewbox { Width = size, Height = size, Child = cv };
    }

    // Kind is "pri" (primary) or "sec". The style reads Tag.
    public static Button Button(string text, string kind)
    {
      Button b = new Button();
      // Styles is null until Init runs, so calling this first fails.
      b.Style = (Style)Styles["PadButton"];
      b.Content = text;
      b.FontFamily = Font;
      SetKind(b, kind);
      return b;
    }

    public static void SetKind(Button b, string kind)
    {
      // Only the exact string "pri" selects the primary look. Null, "sec" or any other value falls
      // through to the secondary branch.
      if (kind == "pri")
      {
        b.Background = IceGradient();
        b.BorderBrush = White(0.30);
        b.Foreground = Navy;
        // The template's Tag trigger turns the blurred Glow layer on for this value. SetKind can
        // be called again later to switch an existing button between the two looks.
        b.Tag = "pri";
      }
      else
      {
        b.Background = White(0.05);
        b.BorderBrush = White(0.13);
        b.Foreground = Text1;
        b.Tag = "sec";
      }
    }

    public static void Animate(DependencyObject target, DependencyProperty prop,
      double from, double to, double ms, IEasingFunction ease)
    {
      // The animation is built before the Still check, so it is simply discarded when animation is
      // off.
      DoubleAnimation a = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(ms));
      a.EasingFunction = ease;
      if (Still)
      {
        // This sets the local value directly, leaving the property at its end state without any
        // timeline.
        target.SetValue(prop, to);
        return;
      }
      ((IAnimatable)target).BeginAnimation(prop, a);
    }

    public static IEasingFunction Out()
    {
      // Each call returns a new easing instance rather than a shared one.
      return new CubicEase { EasingMode = EasingMode.EaseOut };
    }

    /// <summary>
    /// Template triggers are applied in order, and later ones win when several match. In PadButton,
    /// IsEnabled False comes after the Tag trigger, so a disabled primary button loses its glow.
    /// IsPressed comes after IsMouseOver, so pressing hides the hover shine. In PadChoice, keyboard
    /// focus widens the border by 1 and trims the padding by 1, so the content does not shift.
    /// PadCheck's focus Ring uses a negative margin to draw 3 units outside the 20-unit box.
    /// </summary>
    public const string StyleXaml = @"
<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
  <Style x:Key='FocusRing'>
    <Setter Property='Control.Template'>
      <Setter.Value>
        <ControlTemplate>
          <Border Margin='-5' CornerRadius='15' BorderThickness='2' BorderBrush='#86D9F1' SnapsToDevicePixels='True'/>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>
  <Style x:Key='PadButton' TargetType='Button'>
    <Setter Property='Height' Value='40'/>
    <Setter Property='MinWidth' Value='0'/>
    <Setter Property='Padding' Value='20,0'/>
    <Setter Property='FontSize' Value='13.5'/>
    <Setter Property='FontWeight' Value='Bold'/>
    <Setter Property='Cursor' Value='Hand'/>
    <Setter Property='FocusVisualStyle' Value='{StaticResource FocusRing}'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='Button'>
          <Grid SnapsToDevicePixels='True'>
            <Border x:Name='Glow' CornerRadius='12' Background='#86D9F1' Margin='6,10,6,0' Opacity='0'>
              <Border.Effect><BlurEffect Radius='22'/></Border.Effect>
            </Border>
            <Border x:Name='Bg' CornerRadius='12' Background='{TemplateBinding Background}'
                    BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='1'/>
            <Border x:Name='Shine' CornerRadius='12' Background='#FFFFFF' Opacity='0' IsHitTestVisible='False'/>
            <ContentPresenter x:Name='Label' Margin='{TemplateBinding Padding}' HorizontalAlignment='Center'
                              VerticalAlignment='Center' RecognizesAccessKey='False'/>
          </Grid>
          <ControlTemplate.Triggers>
            <Trigger Property='Tag' Value='pri'>
              <Setter TargetName='Glow' Property='Opacity' Value='0.45'/>
            </Trigger>
            <Trigger Property='IsMouseOver' Value='True'>
              <Setter TargetName='Shine' Property='Opacity' Value='0.07'/>
            </Trigger>
            <Trigger Property='IsPressed' Value='True'>
              <Setter TargetName='Shine' Property='Opacity' Value='0'/>
              <Setter TargetName='Bg' Property='Opacity' Value='0.86'/>
            </Trigger>
            <Trigger Property='IsEnabled' Value='False'>
              <Setter TargetName='Bg' Property='Background' Value='#08FFFFFF'/>
              <Setter TargetName='Bg' Property='BorderBrush' Value='#12FFFFFF'/>
              <Setter TargetName='Glow' Property='Opacity' Value='0'/>
              <Setter TargetName='Label' Property='TextElement.Foreground' Value='#8A96A8'/>
              <Setter Property='Cursor' Value='Arrow'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>
  <Style x:Key='ChromeButton' TargetType='Button'>
    <Setter Property='Width' Value='32'/>
    <Setter Property='Height' Value='32'/>
    <Setter Property='Foreground' Value='#8A96A8'/>
    <Setter Property='Cursor' Value='Hand'/>
    <Setter Property='FocusVisualStyle' Value='{x:Null}'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='Button'>
          <Border x:Name='Bg' CornerRadius='9' Background='Transparent'>
            <ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/>
          </Border>
          <ControlTemplate.Triggers>
            <Trigger Property='IsMouseOver' Value='True'>
              <Setter TargetName='Bg' Property='Background' Value='#14FFFFFF'/>
              <Setter Property='Foreground' Value='#EDF3FC'/>
            </Trigger>
            <Trigger Property='IsKeyboardFocused' Value='True'>
              <Setter TargetName='Bg' Property='Background' Value='#14FFFFFF'/>
            </Trigger>
            <Trigger Property='IsEnabled' Value='False'>
              <Setter Property='Opacity' Value='0.35'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>
  <Style x:Key='PadCheck' TargetType='CheckBox'>
    <Setter Property='Foreground' Value='#EDF3FC'/>
    <Setter Property='FontSize' Value='14'/>
    <Setter Property='FontWeight' Value='SemiBold'/>
    <Setter Property='Cursor' Value='Hand'/>
    <Setter Property='FocusVisualStyle' Value='{x:Null}'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='CheckBox'>
          <StackPanel Orientation='Horizontal' Background='Transparent'>
            <Grid Width='20' Height='20'>
              <Border x:Name='Ring' CornerRadius='8' Margin='-3' BorderThickness='2' BorderBrush='#86D9F1' Visibility='Collapsed'/>
              <Border x:Name='Box' CornerRadius='6' BorderThickness='1.5' BorderBrush='#8A96A8' Background='Transparent'/>
              <Viewbox x:Name='Tick' Width='12' Height='12' Visibility='Collapsed'>
                <Canvas Width='24' Height='24'>
                  <Path Data='M5 12.5l4.5 4.5L19 7.5' Stroke='#03081E' StrokeThickness='3'
                        StrokeStartLineCap='Round' StrokeEndLineCap='Round' StrokeLineJoin='Round'/>
                </Canvas>
              </Viewbox>
            </Grid>
            <ContentPresenter Margin='10,0,0,0' VerticalAlignment='Center'/>
          </StackPanel>
          <ControlTemplate.Triggers>
            <Trigger Property='IsChecked' Value='True'>
              <Setter TargetName='Tick' Property='Visibility' Value='Visible'/>
              <Setter TargetName='Box' Property='BorderThickness' Value='0'/>
              <Setter TargetName='Box' Property='Background'>
                <Setter.Value>
                  <LinearGradientBrush StartPoint='0,0' EndPoint='1,1'>
                    <GradientStop Color='#86D9F1' Offset='0'/>
                    <GradientStop Color='#A5B4FC' Offset='1'/>
                  </LinearGradientBrush>
                </Setter.Value>
              </Setter>
            </Trigger>
            <Trigger Property='IsKeyboardFocused' Value='True'>
              <Setter TargetName='Ring' Property='Visibility' Value='Visible'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>
  <Style x:Key='PadChoice' TargetType='RadioButton'>
    <Setter Property='Foreground' Value='#B9C6D9'/>
    <Setter Property='FontSize' Value='13.5'/>
    <Setter Property='FontWeight' Value='SemiBold'/>
    <Setter Property='Cursor' Value='Hand'/>
    <Setter Property='FocusVisualStyle' Value='{x:Null}'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='RadioButton'>
          <Border x:Name='Card' CornerRadius='14' Padding='14,12' BorderThickness='1'
                  Background='#09FFFFFF' BorderBrush='#17FFFFFF'>
            <DockPanel>
              <Grid Width='18' Height='18' DockPanel.Dock='Left' VerticalAlignment='Center' Margin='0,0,12,0'>
                <Ellipse x:Name='Ring' Stroke='#8A96A8' StrokeThickness='1.5'/>
                <Ellipse x:Name='Dot' Width='8' Height='8' Fill='#86D9F1' Visibility='Collapsed'/>
              </Grid>
              <ContentPresenter VerticalAlignment='Center'/>
            </DockPanel>
          </Border>
          <ControlTemplate.Triggers>
            <Trigger Property='IsMouseOver' Value='True'>
              <Setter TargetName='Card' Property='Background' Value='#10FFFFFF'/>
            </Trigger>
            <Trigger Property='IsChecked' Value='True'>
              <Setter TargetName='Card' Property='Background' Value='#1286D9F1'/>
              <Setter TargetName='Card' Property='BorderBrush' Value='#8C86D9F1'/>
              <Setter TargetName='Ring' Property='Stroke' Value='#86D9F1'/>
              <Setter TargetName='Dot' Property='Visibility' Value='Visible'/>
              <Setter Property='Foreground' Value='#EDF3FC'/>
            </Trigger>
            <Trigger Property='IsKeyboardFocused' Value='True'>
              <Setter TargetName='Card' Property='BorderBrush' Value='#86D9F1'/>
              <Setter TargetName='Card' Property='BorderThickness' Value='2'/>
              <Setter TargetName='Card' Property='Padding' Value='13,11'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>
</ResourceDictionary>";
  }
}
