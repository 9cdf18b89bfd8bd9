/*
 * Wraps a polling participant for display, deriving role, display name, initials and avatar brush
 * from the participant record and raising change notifications. The constructor sets id and isMe
 * and picks a role. It then calls Update, which stores the record, chooses a brush and runs
 * InternalUpdate to rebuild the name and initials. Joining a team subscribes to that team's
 * changes so an avatar change re-raises TeamIcon. Guest numbers come from a static counter shared
 * by all instances.
 */
using DojoPolling.Models;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using PelriZa;
using DojoPolling.Enums;

namespace ValvoTia.Session
{
    public class SessionParticipant : BaseAvatar
    {
        private Participant _participant;
        private string _displayName;
        private string _role;
        private string _initials;
        private double _score = 0;
        private double _teamScore = 0;
        private int _rank = 0;
        private ParticipantStateEnum _state;
        public bool isMe;
        /// <summary>
        /// Next guest number to hand out, shared across every instance and incremented each time a
        /// participant first reads GuestIndex.
        /// </summary>
        public static int GuestIndexBase = 1;
        public string id;

        private string guestIndex = null;

        private SessionTeam team = null;

        public SessionParticipant(Participant participant)
        {
            this.id = participant.userId;
            // isMe is fixed at construction by comparing against PollingSession.MyId; a later
            // change of MyId does not update it.
            this.isMe = this.id == PollingSession.MyId;

            // Only INSTRUCTOR maps to "Instructor"; every other course role becomes "Learner".
            switch (participant.courseRole)
            {
                case CourseRole.INSTRUCTOR:
                    _role = "Instructor";
                    break;

                default:
                    _role = "Learner";
                    break;
            }

            // Update sets _participant, which Email and DeviceId dereference, so it must run
            // before either is read.
            Update(participant);
            startLoadAvatar(participant.email);
        }

        public string DisplayNameOrClicker
        {
            get
            {
                // A device id with no email marks a clicker-only participant, shown as the clicker
                // label plus the device id. An empty-string email is not null, so it falls through
                // to the display name.
                if (DeviceId != null && Email == null)
                {
                    return $"{Translations.Clicker} {DeviceId}".Trim();
                }
                else
                {
                    return this._displayName;
                }
            }
        }

        public string DisplayName
        {
            get { return this._displayName; }
            set
            {
                // Raises a change only on an actual change; the other notifying setters here guard
                // the same way.
                if (this._displayName != value)
                {
                    this._displayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public string Role
        {
            get { return this._role; }
        }

        public string Email
        {
            get { return this._participant.email; }
        }

        public string DeviceId
        {
            get { return this._participant.deviceId; }
        }

        public string Initials
        {
            get
            {
                return this._initials;
            }
            set
            {
                if (this._initials != value)
                {
                    this._initials = value;
                    OnPropertyChanged(nameof(Initials));
                }
            }
        }

        public int Rank
        {
            get
            {
                return this._rank;
            }
            set
            {
                if (this._rank == value) return;
                this._rank = value;
                OnPropertyChanged(nameof(Rank));
            }
        }

        public double Score
        {
            get
            {
                return this._score;
            }
            set
            {
                if (this._score == value) return;
                this._score = value;
                OnPropertyChanged(nameof(Score));
            }
        }

        public int CorrectQuestions { get; set; }
        public int TeamCorrectQuestions { get; set; }

        public double TeamScore
        {
            get
            {
                return this._teamScore;
            }
            set
            {
                if (this._teamScore == value) return;
                this._teamScore = value;
                OnPropertyChanged(nameof(TeamScore));
            }
        }

        public ParticipantStateEnum State
        {
            get
            {
                return this._state;
            }
            set
            {
                if (this._state == value)
                {
                    return;
                }
                this._state = value;
                OnPropertyChanged(nameof(State));
                // StatusIcon is derived from the state, so its change is raised alongside State.
                OnPropertyChanged(nameof(StatusIcon));
            }
        }

        public SessionTeam Team
        {
            get
            {
                return team;
            }
            set
            {
                if (this.team == value)
                {
                    return;
                }
                // Leaving a team unsubscribes from it and zeroes the team counters and score
                // before attaching the new one. Assigning a first team skips the reset.
                if (team != null)
                {
                    this.team.PropertyChanged -= Team_PropertyChanged;
                    TeamCorrectQuestions = 0;
                    TeamScore = 0;
                }
                this.team = value;
                if (team != null)
                {
                    this.team.PropertyChanged += Team_PropertyChanged;
                }
                OnPropertyChanged(nameof(Team));
                OnPropertyChanged(nameof(TeamName));
                OnPropertyChanged(nameof(TeamIcon));
            }
        }

        private void Team_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the team's Avatar change is forwarded, as TeamIcon; TeamName is not refreshed
            // here.
            if (e.PropertyName == "Avatar")
            {
                OnPropertyChanged(nameof(TeamIcon));
            }
        }

        public string TeamName
        {
            get
            {
                if (Team != null)
                {
                    return Team.Name;
                }
                return "";
            }
        }

        public string GuestIndex
        {
            get
            {
                // Takes the next shared counter value on first read and caches it. With
                // GuestIndexBase at 3, the first reader gets "3" and the counter becomes 4; later
                // reads return "3" again.
                if (this.guestIndex == null)
                {
                    this.guestIndex = GuestIndexBase.ToString();
                    GuestIndexBase++;
                }
                return this.guestIndex;
            }
        }

        public BitmapImage TeamIcon
        {
            get
            {
                if (Team != null)
                    return Team.Avatar;
                return null;
            }
        }

        public string StatusIcon
        {
            get
            {
                // Disconnected returns a fixed glyph string; any other state returns null.
                switch (_state)
                {
                    case ParticipantStateEnum.DISCONNECTED:
                        return "\uF6AC";
                    default:
                        return null;
                }
            }
        }

        public void Update(Participant participant)
        {
            this._participant = participant;

            if (!string.IsNullOrEmpty(participant.email))
            {
                // The first character's code modulo the email length gives a position, and that
                // character's code modulo the brush count picks the brush. For "ab@x", 'a' is 97
                // and 97 % 4 = 1; the character at 1 is 'b' (98), so the brush index is 98 %
                // AvatarBrushes.Length. The same email always yields the same brush.
                var firstChar = participant.email.ToCharArray()[0] % participant.email.Length;
                int asciiCode = participant.email.ToCharArray()[firstChar];
                avatarBrush = AvatarBrushes[asciiCode % AvatarBrushes.Length];
                OnPropertyChanged(nameof(AvatarBrush));
            }
            else
            {
                avatarBrush = AvatarBrushes[0];
                OnPropertyChanged(nameof(AvatarBrush));
            }
            InternalUpdate();
        }

        /// <summary>
        /// Changes the stored participant record in place, then rebuilds the name, which can move
        /// an unnamed participant between the guest and unknown-guest forms.
        /// </summary>
        public void UpdateDeviceId(string deviceId)
        {
            this._participant.deviceId = deviceId;
            InternalUpdate();
        }

        public void InternalUpdate()
        {
            // Trim removes the joining space when a name part is missing; if both are missing the
            // result is empty.
            var displayName = $"{_participant.firstName} {_participant.lastName}".Trim();

            string initials;
            if (string.IsNullOrEmpty(displayName))
            {
                // Unnamed participants with a device id become numbered guests and consume a guest
                // number on first use. Those without one share the unknown-guest label.
                if (!string.IsNullOrEmpty(_participant.deviceId))
                {
                    displayName = $"{Translations.Guest} {GuestIndex}".Trim();
                    initials = Translations.GuestInitials;
                }
                else
                {
                    displayName = Translations.UnknownGuest;
                    initials = Translations.UnknownGuestInitials;
                }
            }
            else
            {
                // Takes the first character of each present name part, so "Ann" with no last name
                // gives "A".
                var firstInitial = string.IsNullOrEmpty(_participant.firstName) ? "" : _participant.firstName.Substring(0, 1);
                var lastInitial = string.IsNullOrEmpty(_participant.lastName) ? "" : _participant.lastName.Substring(0, 1);
                initials = $"{firstInitial}{lastInitial}";
            }

            DisplayName = displayName;
            Initials = initials;
        }
    }
}
