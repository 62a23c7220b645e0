/*
 * Shows one sender's inbox messages, newest first, and marks that sender's stored unread messages
 * as read. The caller hands the message list to the constructor. The constructor queues the list
 * mapping onto the main thread, then runs the database update and sets the title right away. Both
 * the sender id and the title come from the first message's Data.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex.Messages;
using Prism.Navigation;
using Xamarin.Forms;

namespace ObreRo.ViewModels.Messages
{
    public class InboxMessagePageViewModel : BaseViewModel
    {
        private ObservableCollection<InboxMessageModel> inboxMessages;

        public ObservableCollection<InboxMessageModel> InboxMessages
        {
            get => inboxMessages;
            set => SetProperty(ref inboxMessages, value);
        }

        /// <summary>
        /// Only the mapping is queued onto the main thread, so the read-flag update and the title
        /// can finish before the list appears.
        /// </summary>
        public InboxMessagePageViewModel(INavigationService navigationService, List<InboxMessage> messages) : base(navigationService)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                InboxMessages = MappingInboxMessage(messages);
            });
            UpdateMessageToRead(messages);
            SetPageTitle(messages);
        }

        /// <summary>
        /// Assigns InboxMessages itself before filling it, so bound views watch the collection fill
        /// item by item. It then returns that same collection. Messages created at 09:00 and 10:00
        /// are shown as 10:00, then 09:00. A null list yields an empty collection.
        /// </summary>
        private ObservableCollection<InboxMessageModel> MappingInboxMessage(List<InboxMessage> messages)
        {
            InboxMessages = new ObservableCollection<InboxMessageModel>();

            if (messages != null)
            {
                var orderedMessages = messages.OrderByDescending(m => m.CreatedOn);
                if (orderedMessages == null)
                {
                    return InboxMessages;
                }
                orderedMessages.ToList().ForEach(msg =>
                {
                    InboxMessages.Add(
                        new InboxMessageModel()
                        {
                            Subject = msg.Subject,
                            Message = msg.Message,
                            CreatedOn = msg.CreatedOn
                        });
                });

            }
            return InboxMessages;
        }

        private void SetPageTitle(List<InboxMessage> messages)
        {
            // A null or empty list, or a first message without Data, leaves Title null.
            Title = messages?.FirstOrDefault()?.Data?.SenderName;
        }

        /// <summary>
        /// Marks every stored DTOInboxMessage from this sender with IsRead false, not only the
        /// messages passed in. The whole changed set goes to UpdateData in one call. With no sender
        /// id, nothing is touched.
        /// </summary>
        private void UpdateMessageToRead(List<InboxMessage> messages)
        {
            var senderId = GetSenderId(messages);

            if (senderId == null)
            {
                return;
            }

            var inboxMessages = DbManager.Instance.All<DTOInboxMessage>()
                                           .Where(m => m.SenderId == senderId && m.IsRead == false).ToList();

            foreach (var m in inboxMessages)
            {
                m.IsRead = true;
            }

            DbManager.Instance.UpdateData(inboxMessages);
        }

        private int? GetSenderId(List<InboxMessage> messages)
        {
            if(messages == null)
            {
                return null;
            }
            // Only the first message is read, so the list is treated as coming from a single
            // sender.
            return messages.FirstOrDefault()?.Data?.SenderId;
        }
    }
}
