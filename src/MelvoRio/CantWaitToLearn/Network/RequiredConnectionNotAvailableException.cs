/*
 * Exception type adding no members, raised to signal a missing required connection.
 */
using System;

namespace MelvoRio.CantWaitToLearn.Network
{
  public class RequiredConnectionNotAvailableException : Exception
  {
  }
}
