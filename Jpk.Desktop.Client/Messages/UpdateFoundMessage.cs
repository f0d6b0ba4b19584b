/*
 * Carries the Version of a found update, fixed at construction.
 */
using System;

namespace Jpk.Desktop.Client.Messages
{
  public class UpdateFoundMessage
  {
      public Version Version { get; }

      public UpdateFoundMessage(Version version)
      {
          Version = version;
      }
  }
}
