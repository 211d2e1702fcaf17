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
