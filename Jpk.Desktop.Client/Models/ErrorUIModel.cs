/*
 * Holds the bindable state of an error panel: its visibility, title, content, details, and retry
 * and cancel commands. Every setter stores into its backing field through SetProperty inherited
 * from BindableBase.
 */
using Jpk.Desktop.Client;

namespace Jpk.Desktop.Client.Models
{
  public class ErrorUIModel : BindableBase
  {
    /// <summary>
    /// Visibility is a separate flag, so hiding the panel does not clear the title, content or
    /// details; the old text stays until it is overwritten.
    /// </summary>
    private bool isVisible;

    public bool IsVisible
    {
      get
      {
        return isVisible;
      }
      set
      {
        SetProperty(ref isVisible, value);
      }
    }

    private string title;

    public string Title
    {
      get
      {
        return title;
      }
      set
      {
        SetProperty(ref title, value);
      }
    }

    private string content;

    public string Content
    {
      get
      {
        return content;
      }
      set
      {
        SetProperty(ref content, value);
      }
    }

    private string details;

    public string Details
    {
      get
      {
        return details;
      }
      set
      {
        SetProperty(ref details, value);
      }
    }

    private RelayCommand retryCommand;

    /// <summary>
    /// The commands themselves can be replaced, so each new error can carry its own retry and
    /// cancel handlers.
    /// </summary>
    public RelayCommand RetryCommand
    {
      get
      {
        return retryCommand;
      }
      set
      {
        SetProperty(ref retryCommand, value);
      }
    }

    private RelayCommand cancelCommand;

    public RelayCommand CancelCommand
    {
      get
      {
        return cancelCommand;
      }
      set
      {
        SetProperty(ref cancelCommand, value);
      }
    }
  }
}
