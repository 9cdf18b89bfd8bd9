/*
 * Wraps one chat entry so a view can bind to it. The sender's display details pass through from
 * the SessionParticipant in Sender. A message built from a SessionChatMessage takes its text and
 * time from that message and gets its sender by looking up the user id. A message built with no
 * arguments is stamped with the current time instead.
 */
using DojoPolling.Models.Messages;
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValvoTia.Session
{
    public class ChatMessage : INotifyPropertyChanged
    {
        public SessionParticipant Sender=null;
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayName
        {
            get { return Sender?.DisplayName; }
        }

        public string Role
        {
            get
            {
                // A message with no sender reports the role "Learner", while the other
                // sender-derived properties return null.
                if (Sender == null)
                    return "Learner";
                else
                    return Sender.Role;
            }
        }
        
        public string Initials
        {
            get { return Sender?.Initials; }
        }

        public BitmapImage Avatar
        {
            get { return Sender?.Avatar; }
        }

        public LinearGradientBrush AvatarBrush
        {
            get { return Sender?.AvatarBrush; }
        }

        public bool WasSender
        {
            get { return Sender.isMe; }
        }

        /// <summary>
        /// Formatted with the current culture's short time pattern, so the text changes with the
        /// user's locale.
        /// </summary>
        public string DisplayTime
        {
            get
            {
                return TimeStamp.ToShortTimeString();
            }
        }

        public ChatMessage()
        {
            TimeStamp = DateTime.Now;
        }

        public ChatMessage(SessionChatMessage chat)
        {
            this.Message = chat.message;
            // Only the sender's user id is used; the message keeps whatever participant
            // PollingSession.FindUser returns for it.
            this.Sender = PollingSession.FindUser(chat.sender.userId,null);
            // Keeps the chat's own time rather than the current time, so the order of replayed
            // messages is preserved.
            this.TimeStamp = chat.timeStamp;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
