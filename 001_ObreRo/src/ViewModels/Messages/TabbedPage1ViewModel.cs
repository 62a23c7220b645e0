using Acr.UserDialogs;
using Plugin.Connectivity;
using ObreRo.Model.Database;
using ObreRo.Model.Dratabex.Messages;
using ObreRo.Network;
using ObreRo.Utils;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObreRo.ViewModels.Messages
{
    /// <summary>
    /// Loads request types and inbox messages. New inbox messages are stored locally, and one
    /// summary row is built per sender with that sender's unread count.
    /// </summary>
    public class TabbedPage1ViewModel : BaseViewModel
    {
        private ObservableCollection<RequestTypeMessageModel> requestTypes;
        public ObservableCollection<RequestTypeMessageModel> RequestTypes
        {
            get { return requestTypes; }
            set { SetProperty(ref requestTypes, value, nameof(RequestTypes)); }
        }

        private ObservableCollection<InboxMessageModel> inboxMessagesBySenderId;
        public ObservableCollection<InboxMessageModel> InboxMessagesBySenderId
        {
            get { return inboxMessagesBySenderId; }
            set { SetProperty(ref inboxMessagesBySenderId, value, nameof(InboxMessagesBySenderId)); }
        }

        private ObservableCollection<InboxMessage> inboxMessages;
        public ObservableCollection<InboxMessage> InboxMessages
        {
            get { return inboxMessages; }
            set { SetProperty(ref inboxMessages, value, nameof(InboxMessages)); }
        }

        public TabbedPage1ViewModel(INavigationService navigationService) : base(navigationService)
        {
            try
            {
                // Loading runs on a background task so the constructor returns at once. Request
                // types are fetched before inbox messages, and the progress dialog stays open
                // until both calls have finished.
                Task.Run(async () =>
                {
                    var dialog = DialogUtil.ShowProgress("Loading...");
                    await ExecuteRequestTypeAPI();
                    await ExecuteInboxMessageAPI();
                    dialog.Dispose();
                });
            }
            catch (Exception ex)
            {
            }
        }
        private async Task ExecuteRequestTypeAPI()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                ToastUtil.Show("No Internet Connection Available");
                return;
            }
            else
            {
                await DratabexApi.GetRequestTypes(
                    requestTypes =>
                    {
                        try
                        {
                            var model = requestTypes?.ToList();
                            if (model == null)
                            {
                                return Task.CompletedTask;
                            }
                            // The bound collection is rebuilt on the main thread. A null response
                            // returns early and leaves RequestTypes unchanged.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A new collection is assigned on every call, so results replace
                                // earlier ones instead of being appended.
                                RequestTypes = new ObservableCollection<RequestTypeMessageModel>();
                                foreach (var item in model)
                                {
                                    RequestTypes.Add(new RequestTypeMessageModel()
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        Message = item.Description,
                                        ImagePath = item.IconPath
                                    });
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                        }
                        return Task.CompletedTask;
                    },
                    (title, message) =>
                    {
                        // The server's exact error text is compared to detect a failed login. That
                        // text is broadcast through MessagingCenter, and every other error is
                        // shown as a toast.
                        if (message == "Invalid Login Id or Password.")
                        {
                            MessagingCenter.Send(this, "Invalid Login Id or Password.");
                        }
                        else
                        {
                            ToastUtil.Show(message);
                        }
                        return Task.CompletedTask;
                    });
            }
        }

        private async Task ExecuteInboxMessageAPI()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                ToastUtil.Show("No Internet Connection Available");
                return;
            }
            else
            {
                // GetDateTime returns DateTime.MinValue while the local store is empty and the
                // current time otherwise.
                await DratabexApi.GetInboxMessages(GetDateTime(),
                    inboxMessages =>
                    {
                        try
                        {
                            var messages = inboxMessages?.ToList();
                            // Both collections are reset before the null check, so a null response
                            // clears the inbox lists.
                            InboxMessages = new ObservableCollection<InboxMessage>();
                            InboxMessagesBySenderId = new ObservableCollection<InboxMessageModel>();

                            if (messages == null)
                            {
                                return Task.CompletedTask;
                            }
                            // Every message is saved before the per-sender pass. That way the
                            // unread counts below include messages from this response. The page's
                            // two view models (autowired and OnAppearing's) sync at the same time;
                            // the lock keeps them from both storing a message.
                            lock (SaveLock) messages.ForEach(SaveInboxMessages);
                            // The lists are built from every stored message, so the messages an
                            // earlier sync fetched stay listed after this one.
                            messages = DbManager.Instance.All<DTOInboxMessage>().Select(m => new InboxMessage
                            {
                                Id = m.MessageId, Subject = m.Subject, Message = m.Message, CreatedOn = m.MessageDateTime,
                                Data = new InboxMessageData { SenderId = m.SenderId, SenderName = m.SenderName }
                            }).ToList();
                            messages.ForEach(InboxMessages.Add);
                            // Messages are grouped by Data.SenderId, so every message needs a
                            // non-null Data.
                            var groupedMessages = messages.GroupBy(m => m.Data.SenderId).ToList();

                            groupedMessages.ForEach(messagesBySender =>
                            {
                                // Groups from GroupBy are never empty, so the newest message by
                                // CreatedOn always exists and becomes the sender's preview.
                                var latestMessage = messagesBySender?.OrderByDescending(m => m.CreatedOn)?.FirstOrDefault();
                                var unreadMessages = GetUnReadMessageCountBySenderId(latestMessage.Data.SenderId);
                                var inboxMessageModel = new InboxMessageModel()
                                {
                                    CreatedOn = latestMessage.CreatedOn,
                                    Message = latestMessage.Message,
                                    SenderName = latestMessage.Data.SenderName,
                                    TotalUnReadMessage = unreadMessages,
                                    SenderId = latestMessage.Data.SenderId
                                };
                                InboxMessagesBySenderId.Add(inboxMessageModel);
                            });
                        }
                        catch (Exception ex)
                        {
                        }
                        return Task.CompletedTask;
                    },
                    (title, message) =>
                    {
                        if (message == "Invalid Login Id or Password.")
                        {
                            MessagingCenter.Send(this, "Invalid Login Id or Password.");
                        }
                        else
                        {
                            ToastUtil.Show(message);
                        }
                        return Task.CompletedTask;
                    });
            }
        }

        /// <summary>
        /// Null messages and ids that are already stored are skipped, so repeated fetches add no
        /// duplicate rows. New rows start as unread.
        /// </summary>
        private void SaveInboxMessages(InboxMessage message)
        {
            if (message == null)
            {
                return;
            }

            bool? messageExists = CheckIfMessageAlreadySaved(message.Id);
            if (messageExists == true)
            {
                return;
            }
            var dataToDB = new DTOInboxMessage
            {
                IsRead = false,
                MessageId = message.Id,
                Message = message.Message,
                MessageDateTime = message.CreatedOn,
                SenderId = message.Data.SenderId,
                SenderName = message.Data.SenderName,
                Subject = message.Subject
            };
            DbManager.Instance.InsertData(dataToDB);
        }

        private static readonly object SaveLock = new object();

        private DateTime GetDateTime()
        {
            var messages = DbManager.Instance.All<DTOInboxMessage>();
            if (messages == null || !messages.Any())
            {
                return DateTime.MinValue;
            }
            return DateTime.Now;
        }
        /// <summary>
        /// Counts stored rows for this sender whose IsRead is false. The whole table is read on
        /// every call.
        /// </summary>
        private int GetUnReadMessageCountBySenderId(int senderId)
        {
            var messages = DbManager.Instance.All<DTOInboxMessage>().Where(m => m.SenderId == senderId && m.IsRead == false).Count();

            return messages;
        }
        /// <summary>
        /// Always returns true or false, never null.
        /// </summary>
        private bool? CheckIfMessageAlreadySaved(int messageId)
        {
            return DbManager.Instance.All<DTOInboxMessage>().Where(m => m.MessageId == messageId).Any();
        }
    }
}
