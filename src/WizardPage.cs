using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace LorraRex 
{
  // ==============================================================
  // Helper types and events
 

  /// <summary>
  /// Delegate to report the progress of a process.
  /// </summary>
  public delegate void ProcessEventHandler(object sender, ProcessEventArgs args);

  /// <summary>
  /// Delegate to watch the value change inside 
  /// <see cref="ValidatingWizardPage"/>.
  /// </summary>
  public delegate void ValueChangedHandle(object sender, EventArgs e);
} // namespace LorraRex
