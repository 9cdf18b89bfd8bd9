/*
 * Models a team of session participants with a score, rank and avatar image, and supplies two
 * preset lists of team names with image paths. Membership is kept two-way. AddParticipant detaches
 * the participant from any previous team, inserts it, re-sorts by name and sets its Team;
 * RemoveParticipant and Clear undo the link. ScoreQuestion adds the team's average points on a
 * question to its running score. TeamSizeComparer orders teams by member count, then by name.
 */
using DojoPolling.Enums;
using DojoPolling.Models;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ValvoTia.Session;
using ValvoTia.Utilities;
using PelriZa;
using ValvoTia.ZenriVex;
using ValvoTia.Results.Models;
using System.Linq;
using DojoPolling;

namespace ValvoTia.Session
{
    public class SessionTeam : BaseAvatar, INotifyPropertyChanged
    {
        public string id;

        public string Name { get; set; }
        private double _score = 0;
        private int _rank = 0;

        /// <summary>
        /// Loads the avatar from url through the base class; participants re-raise TeamIcon when
        /// the team reports an Avatar change.
        /// </summary>
        public void SetTeamImage(string url)
        {
            startLoadImage(url);
        }

        /// <summary>
        /// Builds a new array on every read, so changes to one result don't reach later reads. It
        /// holds 44 entries in alphabetical order, each pairing a name with an image path under
        /// animals/.
        /// </summary>
        public static RequestTeam[] ANIMAL_TEAMS
        {
            get
            {
                return new[] {
              new RequestTeam("Bats", "animals/bats.png"),
              new RequestTeam("Bears", "animals/bears.png"),
              new RequestTeam("Beavers", "animals/beavers.png"),
              new RequestTeam("Bees", "animals/bees.png"),
              new RequestTeam("Camels", "animals/camels.png"),
              new RequestTeam("Chameleons", "animals/chameleons.png"),
              new RequestTeam("Crabs", "animals/crabs.png"),
              new RequestTeam("Dogs", "animals/dogs.png"),
              new RequestTeam("Ducks", "animals/ducks.png"),
              new RequestTeam("Elephants", "animals/elephants.png"),
              new RequestTeam("Ferrets", "animals/ferrets.png"),
              new RequestTeam("Foxes", "animals/foxes.png"),
              new RequestTeam("Frogs", "animals/frogs.png"),
              new RequestTeam("Giraffes", "animals/giraffes.png"),
              new RequestTeam("Goats", "animals/goats.png"),
              new RequestTeam("Gorillas", "animals/gorillas.png"),
              new RequestTeam("Hedgehogs", "animals/hedgehogs.png"),
              new RequestTeam("Hippos", "animals/hippos.png"),
              new RequestTeam("Horses", "animals/horses.png"),
              new RequestTeam("Koalas", "animals/koalas.png"),
              new RequestTeam("Lamas", "animals/lamas.png"),
              new RequestTeam("Lions", "animals/lions.png"),
              new RequestTeam("Mice", "animals/mice.png"),
              new RequestTeam("Monkeys", "animals/monkeys.png"),
              new RequestTeam("Octopuses", "animals/octopuses.png"),
              new RequestTeam("Ostriches", "animals/ostriches.png"),
              new RequestTeam("Owls", "animals/owls.png"),
              new RequestTeam("Pandas", "animals/pandas.png"),
              new RequestTeam("Parrots", "animals/parrots.png"),
              new RequestTeam("Penguins", "animals/penguins.png"),
              new RequestTeam("Puffer Fish", "animals/puffer-fish.png"),
              new RequestTeam("Rabbits", "animals/rabbits.png"),
              new RequestTeam("Rhinos", "animals/rhinos.png"),
              new RequestTeam("Sheep", "animals/sheep.png"),
              new RequestTeam("Skunks", "animals/skunks.png"),
              new RequestTeam("Sloths", "animals/sloths.png"),
              new RequestTeam("Snakes", "animals/snakes.png"),
              new RequestTeam("Squirrels", "animals/squirrels.png"),
              new RequestTeam("Turkeys", "animals/turkeys.png"),
              new RequestTeam("Turtles", "animals/turtles.png"),
              new RequestTeam("Walruses", "animals/walruses.png"),
              new RequestTeam("Wild Boars", "animals/wild-boars.png"),
              new RequestTeam("Wolves", "animals/wolves.png"),
              new RequestTeam("Zebras", "animals/zebras.png")
          };
            }
        }

        /// <summary>
        /// Also rebuilt on every read: 26 entries, Team A through Team Z, each with an image path
        /// under letters/.
        /// </summary>
        public static RequestTeam[] LETTER_TEAMS
        {
            get
            {
                return new[] {
                  new RequestTeam("Team A", "letters/A.png"),
                  new RequestTeam("Team B", "letters/B.png"),
                  new RequestTeam("Team C", "letters/C.png"),
                  new RequestTeam("Team D", "letters/D.png"),
                  new RequestTeam("Team E", "letters/E.png"),
                  new RequestTeam("Team F", "letters/F.png"),
                  new RequestTeam("Team G", "letters/G.png"),
                  new RequestTeam("Team H", "letters/H.png"),
                  new RequestTeam("Team I", "letters/I.png"),
                  new RequestTeam("Team J", "letters/J.png"),
                  new RequestTeam("Team K", "letters/K.png"),
                  new RequestTeam("Team L", "letters/L.png"),
                  new RequestTeam("Team M", "letters/M.png"),
                  new RequestTeam("Team N", "letters/N.png"),
                  new RequestTeam("Team O", "letters/O.png"),
                  new RequestTeam("Team P", "letters/P.png"),
                  new RequestTeam("Team Q", "letters/Q.png"),
                  new RequestTeam("Team R", "letters/R.png"),
                  new RequestTeam("Team S", "letters/S.png"),
                  new RequestTeam("Team T", "letters/T.png"),
                  new RequestTeam("Team U", "letters/U.png"),
                  new RequestTeam("Team V", "letters/V.png"),
                  new RequestTeam("Team W", "letters/W.png"),
                  new RequestTeam("Team X", "letters/X.png"),
                  new RequestTeam("Team Y", "letters/Y.png"),
                  new RequestTeam("Team Z", "letters/Z.png")
                };
            }
        }

        /// <summary>
        /// Kept as SessionParticipantList so SortByName is reachable; the public property exposes
        /// only the base collection type.
        /// </summary>
        SessionParticipantList participants = new SessionParticipantList();
        public SortableObservableCollection<SessionParticipant> Participants
        {
            get
            {
                return this.participants;
            }
        }

        public double Score
        {
            get
            {
                return _score;
            }
            set
            {
                if (this._score == value)
                {
                    return;
                }
                this._score = value;
                OnPropertyChanged(nameof(Score));
            }
        }

        /// <summary>
        /// Unlike Score, setting Rank raises no change notification.
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }

        public List<SessionParticipant> leaders = new List<SessionParticipant>();

        public void AddParticipant(SessionParticipant participant)
        {
            // Removing from the old team first keeps a participant in only one team's list.
            // Re-adding to the same team removes it, adds it again and resets its team score.
            if (participant.Team != null)
            {
                participant.Team.RemoveParticipant(participant);
            }
            participants.Add(participant);
            // Re-sorts after each add, so members stay ordered by display name; a later name
            // change does not re-sort.
            participants.SortByName();
            // Setting Team last subscribes the participant to this team's changes and refreshes
            // its team name and icon.
            participant.Team = this;
        }

        public void RemoveParticipant(SessionParticipant participant)
        {
            participants.Remove(participant);
            // Clears the participant's Team even if it was not in this list, which also zeroes its
            // team score.
            participant.Team = null;
        }

        public void Clear()
        {
            // Each member's Team is cleared first, unsubscribing it, before the list is emptied.
            // The Team setter does not touch this collection, so the loop is not disturbed.
            foreach (var p in participants)
            {
                p.Team = null;
            }
            participants.Clear();
        }

        public void ScoreQuestion(TWBaseQuestion question)
        {
            double totalPoints = 0;
            // An empty team returns before dividing, so its score is left unchanged rather than
            // divided by zero.
            if (participants.Count == 0)
            {
                return;
            }

            foreach (var p in Participants)
            {
                // A missing or incorrect response adds nothing; each correct one adds
                // question.Points.
                var response = question.GetResponse(p.id);
                if (response != null && response.isCorrect == true)
                {
                    totalPoints += question.Points;
                }
            }
            // Adds the mean over all members, not just respondents. With 4 members, 10 points per
            // question and 3 correct answers, the score rises by 30 / 4 = 7.5.
            Score = _score + (totalPoints / participants.Count);
        }
    }

    public class TeamSizeComparer : IComparer<SessionTeam>
    {
        public int Compare(SessionTeam x, SessionTeam y)
        {
            // Smaller teams sort first; equal sizes fall back to culture-sensitive string
            // comparison of names.
            if (x.Participants.Count != y.Participants.Count)
            {
                return x.Participants.Count.CompareTo(y.Participants.Count);
            }
            return x.Name.CompareTo(y.Name);
        }
    }
}
