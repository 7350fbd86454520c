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
  /// <see cref="UpDown"/>.
  /// </summary>
  public delegate void ValueChangedHandle(object sender, EventArgs e);

  /// <summary>
  /// Arguments of a <see cref="ProcessEventHandler"/>.
  /// </summary>
  public class ProcessEventArgs : EventArgs
  {
  } // class ProcessEventArgs

  /// <summary>
  /// One page of a <see cref="Wizard"/>; its content is the body of the page.
  /// </summary>
  public class WizardPage : ContentControl
  {
    /// <summary>
    /// The title shown above the page.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
      "Title", typeof(string), typeof(WizardPage));

    /// <summary>
    /// The description shown below the title.
    /// </summary>
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
      "Description", typeof(string), typeof(WizardPage));

    /// <summary>
    /// The type of the page.
    /// </summary>
    public static readonly DependencyProperty PageTypeProperty = DependencyProperty.Register(
      "PageType", typeof(WizardPageType), typeof(WizardPage), new PropertyMetadata(WizardPageType.Content));

    /// <summary>
    /// The page that Next goes to; if null, the next page in order.
    /// </summary>
    public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register(
      "NextPage", typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, Buttons_Changed));

    /// <summary>
    /// The page that Back goes to; if null, the page before in order.
    /// </summary>
    public static readonly DependencyProperty PreviousPageProperty = DependencyProperty.Register(
      "PreviousPage", typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, Buttons_Changed));

    /// <summary>
    /// Whether Finish is enabled on this page although there is a next page.
    /// </summary>
    public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(
      "CanFinish", typeof(bool), typeof(WizardPage), new PropertyMetadata(false, Buttons_Changed));

    /// <summary>
    /// Whether Next is enabled on this page.
    /// </summary>
    public static readonly DependencyProperty CanSelectNextPageProperty = DependencyProperty.Register(
      "CanSelectNextPage", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, Buttons_Changed));

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public string Description
    {
      get { return (string)GetValue(DescriptionProperty); }
      set { SetValue(DescriptionProperty, value); }
    }

    public WizardPageType PageType
    {
      get { return (WizardPageType)GetValue(PageTypeProperty); }
      set { SetValue(PageTypeProperty, value); }
    }

    public WizardPage NextPage
    {
      get { return (WizardPage)GetValue(NextPageProperty); }
      set { SetValue(NextPageProperty, value); }
    }

    public WizardPage PreviousPage
    {
      get { return (WizardPage)GetValue(PreviousPageProperty); }
      set { SetValue(PreviousPageProperty, value); }
    }

    public bool CanFinish
    {
      get { return (bool)GetValue(CanFinishProperty); }
      set { SetValue(CanFinishProperty, value); }
    }

    public bool CanSelectNextPage
    {
      get { return (bool)GetValue(CanSelectNextPageProperty); }
      set { SetValue(CanSelectNextPageProperty, value); }
    }

    private static void Buttons_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Wizard wizard = ((WizardPage)d).Parent as Wizard;
      if (wizard != null)
        wizard.UpdateButtons();
    }
  } // class WizardPage
} // namespace LorraRex
