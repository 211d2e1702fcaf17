using System.Runtime;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace IcePadSetup
{
  // One setup step with its state and note.
  /// <summary>
  /// State starts as Waiting, the enum default. Note stays null until it is assigned.
  /// </summary>
  internal sealed class Step
  {
    public string Label, Icon;
    public StepState State;
    public string Note;
    public Step(string label, string icon) { Label = label; Icon = icon; }
  }
}
