/*
 * Polls for email transactions marked Ready and sends them on a timer. Each tick either reloads
 * the pending list through MailDAO when it is empty, or drains the whole list in one pass.
 * Enterprise servers send each email directly and raise EmailTransactionEvent. Other installations
 * first forward any attached files to the enterprise server over a socket, then submit the mail
 * and mark it Sent. The _processing flag and a lock on the list keep a reload and a drain from
 * running at the same time within one instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Web;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.DB
{
  public class MailQueueManager : IDisposable
  {
    /// <summary>
    /// Raised for each transaction handled on the enterprise-server path, right after SendEmail,
    /// whatever its outcome.
    /// </summary>
    public MailQueueEmailDelegate EmailTransactionEvent;

    private List<EmailTransaction> _pendingEmails = new List<EmailTransaction>();
    private Timer _timer1;
    /// <summary>
    /// True while the list is being reloaded or drained; a tick that sees it true does nothing, so
    /// a slow batch is not overlapped by the next tick.
    /// </summary>
    private bool _processing = false;
    private bool _disposed;
    private SocketBase _socketBase1;

    public MailQueueManager()
    {
      // Enterprise servers tick every 5 s and others every 10 s; the first tick comes 5 s after
      // construction in both cases.
      int iTimerSpeed = AppSettings.IsEnterpriseServer ? 5000 : 10000;
      _timer1 = new Timer(timer1_Tick, null, 5000, iTimerSpeed);
      // Only non-enterprise instances get a socket, used to forward attachment files; without a
      // configured endpoint _socketBase1 stays null.
      if(!AppSettings.IsEnterpriseServer)
      {
        var endPoint = Tools.EntServerEndPoint;
        if (endPoint != null)
        {
          _socketBase1 = new SocketBase(endPoint.Address.ToString(), endPoint.Port);
          _socketBase1.ThisAuthBase = new AuthBase(AppProperties.OrgId, AppProperties.OffId, AppSettings.Terminal.Id,
            ConnectionType.HttpFormPost, ConnectingModule.RequestMail);
        }
      }
    }

    public int Count
    {
      get
      {
        lock (_pendingEmails)
        {
          return _pendingEmails.Count;
        }
      }
    }

    public void UpdateQueues()
    {
      _processing = true;
      Exception er = null;
      lock (_pendingEmails)
      {
        // Replaces the whole list rather than appending to it, and the error from the DAO is
        // discarded.
        _pendingEmails = MailDAO.EmailTransactionGetToBeSent(-1, StatusType.Ready, out er);
      }
      _processing = false;
    }

    private void NextEmail()
    {
      // Outside independent-practice networks nothing is sent while offline; the list is kept for
      // a later tick.
      if (AppSettings.NetworkType != NetworkType.IndependentPractice && !SocketBase.ConnectedToInternet())
      {
        return;
      }
      _processing = true;
      lock (_pendingEmails)
      {
        if (_pendingEmails.Count > 0)
        {
          while (_pendingEmails.Count > 0)
          {
            var emailTransaction = _pendingEmails[0];
            // The email is removed before sending, so a failed one is not retried from this list;
            // it comes back only if a later reload returns it.
            _pendingEmails.RemoveAt(0);

            if (emailTransaction.Status == StatusType.Ready)
            {
              Exception er = null;
              if (!AppSettings.IsEnterpriseServer)
              {
                if (emailTransaction.Files != null)
                {
                  foreach (string filename in emailTransaction.Files)
                  {
                    byte[] fileBytes = FileDAO.GetBytes(ResourceType.XmlFile, 0, 0, 0, filename, false, ref er);
                    if (er == null)
                    {
                      FileDAO.SaveFile(_socketBase1, ResourceType.XmlFile, 0, 0, 0, filename, fileBytes, true);
                    }
                  }
                }

                // GetBytes sets er only when a read fails, so the first failed read skips the
                // files after it and leaves the email unsent.
                if (er == null)
                {
                  MailDAO.NewMailToPatientnNotUrl(emailTransaction, emailTransaction.OrgId, emailTransaction.UserId, false, true, out er);
                  if (er == null)
                  {
                    MailDAO.EmailTransactionUpdSts(emailTransaction.OrgId, emailTransaction.Id, StatusType.Sent, out er);
                  }
                }
              }
              else
              {
                MailDAO.SendEmail(emailTransaction, out er);
                // Fired even when SendEmail set er.
                FireEmailTransactionEvent(emailTransaction);
              }
            }
          }
        }
      }
      _processing = false;
    }

    private void FireEmailTransactionEvent(EmailTransaction iEmailTransaction)
    {
      if (EmailTransactionEvent != null)
      {
        EmailTransactionEvent(iEmailTransaction);
      }
    }

    private void timer1_Tick(object iState)
    {
      if (!_processing && !_disposed)
      {
        if (_pendingEmails == null || _pendingEmails.Count == 0)
        {
          // no pending transactions, refresh list
          UpdateQueues();
          return;
        }
        else
        {
          NextEmail();
        }
      }
    }

    public void Dispose()
    {
      // timer1_Tick checks both flags, so a callback that runs after this point does no work.
      _disposed = true;
      _processing = true;

      if (_timer1 != null)
      {
        _timer1.Dispose();
      }

      if (_socketBase1 != null)
      {
        _socketBase1.Dispose();
        _socketBase1 = null;
      }
    }
  }
}
