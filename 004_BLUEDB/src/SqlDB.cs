/*
 * Declares a void callback type that takes one EmailTransaction and returns nothing.
 */
using System.Data.SqlClient;

using BLUE.Global.Tools;
using BLUE.Abstract;
using BLUE.Abstract.School;
using BLUE.Abstract.Generic;
using Twilio;

namespace BLUE.DB
{
  public delegate void MailQueueEmailDelegate(EmailTransaction iEmailTransaction);
}
