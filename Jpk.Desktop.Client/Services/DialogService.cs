/*
 * Shows the app's modal dialogs with ModernUI's ModernDialog and the Win32 file dialogs. Each call
 * builds a fresh dialog and blocks in ShowDialog until it closes. The error overloads differ in
 * what becomes the content. It can be plain text in a read-only text box, a message chosen from an
 * HTTP status, or a typed error object paired with a button that copies its GetDescription() text
 * through the injected clipboard service. File dialogs return the chosen path or null, and the
 * question dialog returns the raw nullable result.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Jpk.Desktop.Client.Contracts;
using Jpk.Desktop.Models;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Models.Xml;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Jpk.Desktop.Client.Services
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Used only by the copy-details buttons of the typed error overloads.
        /// </summary>
        readonly IClipboardService clipboardService;

        public DialogService(IClipboardService clipboardService)
        {
            this.clipboardService = clipboardService;
        }

        public void ShowError(Exception ex)
        {
            // Passes the full ToString text, which carries the stack trace and any inner
            // exceptions, to the read-only text box overload.
            ShowError("Wystąpił błąd", ex.ToString());
        }

        public void ShowError(string title, HttpStatusCode statusCode)
        {
            var dialog = new ModernDialog
            {
                Title = title
            };
            // Only 503 and 500 get fixed advice. Any other code falls to the generic text, which
            // appends the enum name, so 404 shows NotFound, while a value with no enum name prints
            // as its number.
            if (statusCode == HttpStatusCode.ServiceUnavailable)
            {
                dialog.Content = "Usługa jest tymczasowo niedostępna. Spróbuj ponownie później.";
            }
            else if (statusCode == HttpStatusCode.InternalServerError)
            {
                dialog.Content = "Wystąpił problem z serwerem. Spróbuj ponownie później.";
            }
            else
            {
                dialog.Content = $"Wystąpił nieokreślony błąd. Spróbuj ponownie później.{Environment.NewLine}Kod odpowiedzi serwera: {statusCode}";
            }

            dialog.CloseButton.Content = "zamknij";
            // Buttons is replaced wholesale, so the relabelled close button is the only button
            // shown.
            dialog.Buttons = new[] { dialog.CloseButton };

            dialog.ShowDialog();
        }

        public void ShowError(string title, string details)
        {
            // A read-only text box lets the user select and copy long details, and wrapping plus
            // automatic scrolling keep long traces inside the dialog.
            var dialog = new ModernDialog
            {
                Title = title,
                Content = new TextBox
                {
                    IsReadOnly = true,
                    IsReadOnlyCaretVisible = false,
                    Text = details,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                }
            };
            dialog.CloseButton.Content = "zamknij";
            dialog.Buttons = new[] { dialog.CloseButton };

            dialog.ShowDialog();
        }

        public void ShowError(string title, ErrorInfo errorInfo)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = errorInfo
            };
            // The lambda captures errorInfo and calls GetDescription() at click time, so the
            // copied text is that method's output rather than whatever the dialog renders for the
            // object.
            var copyDetailsButton = new Button { Content = "kopiuj szczegóły do schowka" };
            copyDetailsButton.Click += (sender, args) => clipboardService.SetText(errorInfo.GetDescription());
            dialog.CloseButton.Content = "zamknij";
            // Button order here fixes display order: the copy button comes before close.
            dialog.Buttons = new[] { copyDetailsButton, dialog.CloseButton };

            dialog.ShowDialog();
        }

        public void ShowCustomError(Exception ex, string title)
        {
            // Unlike ShowError(Exception), the exception object itself becomes the content, with
            // no text box and no copy button.
            var dialog = new ModernDialog
            {
                Title = title,
                Content = ex
            };
            dialog.CloseButton.Content = "zamknij";
            dialog.Buttons = new[] { dialog.CloseButton };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Same layout as the ErrorInfo overload. The four typed overloads differ only in parameter
        /// type, each copying through its own GetDescription().
        /// </summary>
        public void ShowError(string title, CloudErrorInfo errorInfo)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = errorInfo
            };
            var copyDetailsButton = new Button { Content = "kopiuj szczegóły do schowka" };
            copyDetailsButton.Click += (sender, args) => clipboardService.SetText(errorInfo.GetDescription());
            dialog.CloseButton.Content = "zamknij";
            dialog.Buttons = new[] { copyDetailsButton, dialog.CloseButton };

            dialog.ShowDialog();
        }

        public void ShowError(string title, VerificationErrorInfo errorInfo)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = errorInfo
            };
            var copyDetailsButton = new Button { Content = "kopiuj szczegóły do schowka" };
            copyDetailsButton.Click += (sender, args) => clipboardService.SetText(errorInfo.GetDescription());
            dialog.CloseButton.Content = "zamknij";
            dialog.Buttons = new[] { copyDetailsButton, dialog.CloseButton };

            dialog.ShowDialog();
        }

        public void ShowError(string title, ConversionErrorInfo errorInfo)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = errorInfo
            };
            var copyDetailsButton = new Button { Content = "kopiuj szczegóły do schowka" };
            copyDetailsButton.Click += (sender, args) => clipboardService.SetText(errorInfo.GetDescription());
            dialog.CloseButton.Content = "zamknij";
            dialog.Buttons = new[] { copyDetailsButton, dialog.CloseButton };

            dialog.ShowDialog();
        }

        public string ShowFileOpenDialog(string filter, string location)
        {
            var dialog = new OpenFileDialog
            {
                InitialDirectory = location ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = filter,
            };
            // ShowDialog returns bool?. Only true yields a path, and cancelling or closing returns
            // null, so callers must check for null.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }

        public string ShowFileSaveDialog(string fileName, string filter, string location)
        {
            var dialog = new SaveFileDialog()
            {
                InitialDirectory = location ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                DefaultExt = Path.GetExtension(fileName),
                FileName = fileName,
                Filter = filter,
            };
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }

        public void ShowMessage(string title, string content)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = content
            };

            dialog.CloseButton.Content = "ok";
            dialog.Buttons = new[] { dialog.OkButton };

            dialog.ShowDialog();
        }

        public bool? ShowOkCancelQuestion(string title, string content, string okContent, string cancelContent)
        {
            var dialog = new ModernDialog
            {
                Title = title,
                Content = content,
            };

            dialog.OkButton.Content = okContent;
            dialog.CancelButton.Content = cancelContent;
            dialog.Buttons = new[] { dialog.OkButton, dialog.CancelButton };

            // The nullable result is returned unchanged, so callers must handle null as well as
            // false.
            return dialog.ShowDialog();
        }
    }
}
