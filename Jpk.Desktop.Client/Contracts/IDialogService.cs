/*
 * Declares the dialogs the client can show: file open and save pickers that take a filter and an
 * optional starting location, plain messages, an OK/Cancel question, and error displays overloaded
 * for exceptions, several error-info types, an HTTP status code or a plain detail string.
 */
using System;
using System.Net;
using Jpk.Desktop.Models;
using Jpk.Desktop.Models.Dto;
using Jpk.Desktop.Models.Xml;

namespace Jpk.Desktop.Client.Contracts
{
  public interface IDialogService
  {
      string ShowFileOpenDialog(string filter, string location = null);
      string ShowFileSaveDialog(string fileName, string filter, string location = null);
      void ShowMessage(string title, string content);
      /// <summary>
      /// Returns a nullable bool; the default button captions are used when the caller supplies
      /// none.
      /// </summary>
      bool? ShowOkCancelQuestion(string title, string content, string okContent = "ok", string cancelContent = "anuluj");
      void ShowError(Exception ex);
      void ShowCustomError(Exception ex, string title);
      void ShowError(string title, ErrorInfo errorInfo);
      void ShowError(string title, CloudErrorInfo errorInfo);
      void ShowError(string title, VerificationErrorInfo errorInfo);
      void ShowError(string title, ConversionErrorInfo errorInfo);
      void ShowError(string title, HttpStatusCode statusCode);
      void ShowError(string title, string details);

  }
}
