/*
 * Holds the state of one live polling session in static members: learners keyed by user or device
 * id, instructors, teams with a pool of unassigned learners, polled questions, scoreboards and
 * chat. Participants and teams come from the polling server through AddParticipant,
 * AddPollingTeams and Recovery, or are built locally by StartTeamsMode when no server session is
 * connected. UpdateScores picks the scoring path by server connection. When connected it only
 * marks scores dirty, and the Updated* properties fetch leaders from the server on their next
 * read. Otherwise UpdateScores_Preview tallies responses locally and rebuilds ranks, team ranks
 * and team MVPs. Clear resets the collections and totals but keeps the moderator among the
 * instructors, and three events report changes to teams, the polling question and unread chat.
 */
using DojoPolling;
using DojoPolling.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValvoTia.ZenriVex;
using ValvoTia.Utilities;

namespace ValvoTia.Session
{
    public static class PollingSession
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backing field of PollingQuestion; assigning it directly skips the PollingTime update and
        /// the PollingChanged event.
        /// </summary>
        public static TWBaseQuestion pollingQuestion = null;
        public static TWBaseQuestion resultsQuestion = null;
        public static string MyId;

        /// <summary>
        /// Orders participants by DisplayName ascending, using culture-sensitive string.CompareTo.
        /// </summary>
        public class NameSorter : Comparer<SessionParticipant>
        {
            public override int Compare(SessionParticipant x, SessionParticipant y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            }
        }

        /// <summary>
        /// Sorts by Score descending, with DisplayName ascending breaking ties; for example, scores
        /// 5, 9 and 5 come out as 9, then the two 5s by name.
        /// </summary>
        private class ScoreSorter : Comparer<SessionParticipant>
        {
            public override int Compare(SessionParticipant x, SessionParticipant y)
            {
                if (x.Score > y.Score)
                    return -1;
                if (x.Score < y.Score)
                    return 1;
                return x.DisplayName.CompareTo(y.DisplayName);
            }
        }

        /// <summary>
        /// Orders teams by their first leader, so teams with a higher-scoring MVP come first and
        /// teams without leaders sink to the end.
        /// </summary>
        private class MVPSorter : Comparer<SessionTeam>
        {
            public override int Compare(SessionTeam xTeam, SessionTeam yTeam)
            {
                SessionParticipant x = xTeam.leaders.Count > 0 ? xTeam.leaders[0] : null;
                SessionParticipant y = yTeam.leaders.Count > 0 ? yTeam.leaders[0] : null;
                // This catches the same leader reference or both teams having no leader, which
                // would otherwise reach the null checks below.
                if (x == y)
                    return 0;
                if (x == null)
                    return 1;
                if (y == null)
                    return -1;
                if (x.Score > y.Score)
                    return -1;
                if (x.Score < y.Score)
                    return 1;
                // On equal leader scores, the team with the larger Rank value goes first; name
                // comparisons follow only after that.
                if (xTeam.Rank > yTeam.Rank)
                    return -1;
                if (xTeam.Rank < yTeam.Rank)
                    return 1;
                if (xTeam.Name != yTeam.Name)
                    return xTeam.Name.CompareTo(yTeam.Name);
                return x.DisplayName.CompareTo(y.DisplayName);
            }
        }

        /// <summary>
        /// Sorts teams by Score descending, with team Name ascending breaking ties.
        /// </summary>
        private class TeamScoreSorter : Comparer<SessionTeam>
        {
            public override int Compare(SessionTeam x, SessionTeam y)
            {
                if (x.Score > y.Score)
                    return -1;
                if (x.Score < y.Score)
                    return 1;
                return x.Name.CompareTo(y.Name);
            }
        }

        public static DojoPolling.Models.SessionDetails details = null;
        private static ObservableCollection<TWBaseQuestion> polledQuestions = new ObservableCollection<TWBaseQuestion>();
        private static ObservableCollection<ChatMessage> chatMessages = new ObservableCollection<ChatMessage>();

        /// <summary>
        /// Set when a question is scored while connected, so the next UpdatedScoreBoard read
        /// fetches leaders from the server instead of returning the cached board.
        /// </summary>
        private static bool isScoringDirty = false;
        /// <summary>
        /// Shared by both team board properties; UpdateLiveTeamScoring clears it and refreshes both
        /// boards at once.
        /// </summary>
        private static bool isTeamScoringDirty = false;
        /// <summary>
        /// Rank given to participants with score zero, including new joiners; UpdateRanks
        /// recomputes it and Clear resets it to 1.
        /// </summary>
        public static int ZeroRank = 1;
        private static int unreadChat = 0;
        /// <summary>
        /// While true, incoming chat messages do not raise the unread count.
        /// </summary>
        public static bool ChatObserved = false;

        public static event EventHandler TeamsChanged;
        public static event EventHandler PollingChanged;
        // notify if there is new chat
        public delegate void UnreadChatEventHandler(int unreadCount);
        public static event UnreadChatEventHandler UnreadChatChanged;

        /// <summary>
        /// Keyed by PollingId and kept in step with polledQuestions by AddPolledQuestion, so
        /// duplicates are detected without scanning the list.
        /// </summary>
        private static SortedList<string, TWBaseQuestion> polledQuestionLookup = new SortedList<string, TWBaseQuestion>();
        /// <summary>
        /// Holds learners only, keyed by userId, or by deviceId when the userId is empty;
        /// instructors live only in the instructors list.
        /// </summary>
        private static SortedList<string, SessionParticipant> participants = new SortedList<string, SessionParticipant>();
        private static List<SessionTeam> teams = new List<SessionTeam>();
        /// <summary>
        /// Pseudo-team holding learners who are not in any team; ClearTeams refills it with every
        /// learner.
        /// </summary>
        private static SessionTeam unassigned = new SessionTeam();
        public static DateTime PollingTime = DateTime.Now;
        private static SessionParticipantList learners = new SessionParticipantList();
        /// <summary>
        /// In preview, learners are added as they join and the board is re-sorted by score after
        /// each question; when connected, it is rebuilt in the server's order.
        /// </summary>
        private static List<SessionParticipant> scoreBoard = new List<SessionParticipant>();
        private static List<SessionTeam> teamMVPScoreBoard = new List<SessionTeam>();
        private static List<SessionTeam> teamScoreBoard = new List<SessionTeam>();
        private static SessionParticipantList instructors = new SessionParticipantList();
        public static SessionParticipant Moderator;

        /// <summary>
        /// Resets the session for a new run; PollingQuestion, details and MyId are left as they
        /// are.
        /// </summary>
        public static void Clear()
        {
            polledQuestions.Clear();
            polledQuestionLookup.Clear();
            chatMessages.Clear();
            // Each team is cleared before the list is dropped, so every team lets go of its
            // members first.
            teams.ForEach(team => team.Clear());
            unassigned.Clear();
            teams.Clear();
            instructors.Clear();
            learners.Clear();
            scoreBoard.Clear();
            teamScoreBoard.Clear();
            teamMVPScoreBoard.Clear();
            participants.Clear();
            IsAutoAssigned = false;
            // Clearing the instructors would lose the moderator, so the moderator is put back
            // right away.
            if (Moderator != null)
                instructors.Add(Moderator);
            TotalPoints = 0;
            TotalGradedQuestions = 0;
            TotalTeamPoints = 0;
            TotalTeamGradedQuestions = 0;
            ZeroRank = 1;
            SessionParticipant.GuestIndexBase = 1;
            unreadChat = 0;
            // unreadChat was set directly, bypassing the UnreadChat setter, so listeners are told
            // about the zero here.
            if (UnreadChatChanged != null)
                UnreadChatChanged(0);
        }

        /// <summary>
        /// An instructor already present with the same id blocks the add; in that case Moderator
        /// keeps its previous value.
        /// </summary>
        public static void SetModerator(DojoPolling.Models.Participant newModerator)
        {
            if (!instructors.Any(test => test.id == newModerator.userId))
            {
                Moderator = new SessionParticipant(newModerator);
                instructors.Add(Moderator);
            }
        }

        private static bool enableSortByName = true;

        public static bool EnableSortByName
        {
            get { return enableSortByName; }
            // Turning sorting on re-sorts the learners at once; turning it off leaves their
            // current order alone.
            set
            {
                if (enableSortByName != value)
                {
                    enableSortByName = value;
                    if (enableSortByName)
                        learners.SortByName();
                }
            }
        }
        /// <summary>
        /// Instructors go only into the instructors list, once per id. Learners are updated if
        /// already known, and otherwise registered in the lookup, learners, scoreboard and a team.
        /// </summary>
        public static void AddParticipant(DojoPolling.Models.Participant newParticipant)
        {
            if (newParticipant.courseRole != CourseRole.INSTRUCTOR)
            {
                // Guests without a userId are keyed by deviceId; this changes the caller's object,
                // which FindParticipant relies on to look the new entry up.
                if (String.IsNullOrEmpty(newParticipant.userId))
                    newParticipant.userId = newParticipant.deviceId;
                if (participants.ContainsKey(newParticipant.userId))
                {
                    participants[newParticipant.userId].Update(newParticipant);
                    // A rejoining learner keeps their scores, rank and team; only the details and
                    // connection state are refreshed.
                    participants[newParticipant.userId].State = newParticipant.connected ? ParticipantStateEnum.CONNECTED : ParticipantStateEnum.DISCONNECTED;
                }
                else
                {
                    SessionParticipant sessionParticipant = new SessionParticipant(newParticipant);
                    sessionParticipant.State = newParticipant.connected ? ParticipantStateEnum.CONNECTED : ParticipantStateEnum.DISCONNECTED;
                    participants.Add(newParticipant.userId, sessionParticipant);
                    learners.Add(sessionParticipant);
                    scoreBoard.Add(sessionParticipant);
                    // A newcomer has no score yet, so they share the rank of the zero-score group.
                    sessionParticipant.Rank = ZeroRank;
                    if (enableSortByName)
                        learners.SortByName();
                    // Under auto-assignment, the newcomer joins whichever team TeamSizeComparer
                    // orders first.
                    if (IsAutoAssigned)
                    {
                        List<SessionTeam> sortedTeams = new List<SessionTeam>(teams);
                        sortedTeams.Sort(new TeamSizeComparer());
                        sortedTeams[0].AddParticipant(sessionParticipant);
                    }
                    else if (newParticipant.team != null)
                    {
                        // Otherwise the server's team id decides; if no local team matches, the
                        // learner joins no team and is not put in unassigned either.
                        SessionTeam team = Teams.FirstOrDefault(test => test.id == newParticipant.team.id);
                        if (team != null)
                            team.AddParticipant(sessionParticipant);
                    }
                    else
                        unassigned.AddParticipant(sessionParticipant);
                }
            }
            else if (!instructors.Any(test => test.id == newParticipant.userId))
            {
                // Instructors are not added to participants, so FindParticipant never returns
                // them; FindUser searches them separately.
                SessionParticipant sessionParticipant = new SessionParticipant(newParticipant);
                instructors.Add(sessionParticipant);
            }
        }
        /// <summary>
        /// The entry is kept, with its scores and team, so a later AddParticipant for the same id
        /// restores it.
        /// </summary>
        public static void ParticipantLeft(string userId)
        {
            if (participants.ContainsKey(userId))
                participants[userId].State = ParticipantStateEnum.DISCONNECTED;
        }
        /// <summary>
        /// Looks a learner up by senderId. If none is found and a deviceId is given, it registers a
        /// new learner through AddParticipant. With no deviceId, an unknown id returns null without
        /// creating anyone.
        /// </summary>
        public static SessionParticipant FindParticipant(string senderId, string deviceId)
        {
            if (senderId != null && participants.ContainsKey(senderId))
            {
                SessionParticipant participant = participants[senderId];
                // A known user who answers from another device has the stored device id updated.
                if (deviceId != null && deviceId != participant.DeviceId)
                    participant.UpdateDeviceId(deviceId);
                return participant;
            }
            else if (!String.IsNullOrEmpty(deviceId))
            {
                // senderId may be null here; AddParticipant then swaps in deviceId as the key.
                DojoPolling.Models.Participant newParticipant = new DojoPolling.Models.Participant() { userId = senderId, deviceId = deviceId };
                AddParticipant(newParticipant);
                // For example, senderId null with deviceId "d1" is stored under "d1", so this
                // lookup finds it.
                if (participants.ContainsKey(newParticipant.userId))
                    return participants[newParticipant.userId];
            }
            return null;
        }

        /// <summary>
        /// Falls back to the instructors; Enumerable.Single throws when no instructor, or more than
        /// one, has this id.
        /// </summary>
        public static SessionParticipant FindUser(string senderId, string deviceId)
        {
            SessionParticipant user = FindParticipant(senderId, deviceId);
            if (user == null)
                user = instructors.Single(item => item.id == senderId);
            return user;
        }

        /// <summary>
        /// Throws when no team, or more than one team, has this id.
        /// </summary>
        public static SessionTeam FindTeam(string id)
        {
            return Teams.Single(item => item.id == id);
        }

        public static SortableObservableCollection<SessionParticipant> Learners
        {
            get { return learners; }
        }
        public static SortableObservableCollection<SessionParticipant> Instructors
        {
            get { return instructors; }
        }


        /// <summary>
        /// When connected, team mode is started on the server. Offline, preview teams are built
        /// locally and every learner is auto-assigned before TeamsChanged fires.
        /// </summary>
        public static void StartTeamsMode(DojoPolling.RequestTeam[] teams)
        {
            foreach (DojoPolling.RequestTeam team in teams)
            {
                // Prefixes each image name with the selected region's CDN address, changing the
                // caller's array in place.
                team.imageUrl = PelriZa.Servers.RegionsServer.SelectedRegion.GetUrl("CDN_CONTENT") + "images/team-avatars/" + team.imageUrl;
            }
            if (DojoPolling.PollingServer.Instance != null && DojoPolling.PollingServer.Instance.ConnectedToSession)
                DojoPolling.PollingServer.Instance.StartTeamMode(teams);
            else
            {
                // Preview teams replace any current teams and put every learner back into
                // unassigned before AutoAssign spreads them out.
                AddPreviewTeams(teams);
                IsAutoAssigned = true; //by default
                AutoAssign();
                if (TeamsChanged != null)
                    TeamsChanged(null, null);

            }
        }
        /// <summary>
        /// Local teams are cleared and TeamsChanged fires whether or not the server was told.
        /// </summary>
        public static void EndTeamsMode()
        {
            if (DojoPolling.PollingServer.Instance != null && DojoPolling.PollingServer.Instance.ConnectedToSession)
                DojoPolling.PollingServer.Instance.EndTeamMode();
            ClearTeams();
            IsAutoAssigned = false;
            if (TeamsChanged != null)
                TeamsChanged(null, null);
        }
        public static IList<SessionTeam> Teams
        {
            get { return teams; }
        }

        public static SessionTeam Unassigned
        {
            get { return unassigned; }
        }

        public static bool IsAutoAssigned { get; set; }
        /// <summary>
        /// Deals unassigned learners round-robin over the teams in TeamSizeComparer order, which is
        /// fixed once before the loop; for example, five learners and teams [A, B] go to A, B, A,
        /// B, A.
        /// </summary>
        public static void AutoAssign()
        {
            List<SessionTeam> sortedTeams = new List<SessionTeam>(teams);
            sortedTeams.Sort(new TeamSizeComparer());
            int index = 0;
            // The loop ends only because adding a participant to a team takes them out of
            // unassigned, so Participants[0] is the next learner still waiting.
            while (unassigned.Participants.Count > 0)
            {
                sortedTeams[index % sortedTeams.Count].AddParticipant(unassigned.Participants[0]);
                index++;
            }
        }
        /// <summary>
        /// Replaces all local teams with the server's list, then notifies listeners once.
        /// </summary>
        public static void AddPollingTeams(DojoPolling.Models.PollingTeam[] teams)
        {
            ClearTeams();
            foreach (DojoPolling.Models.PollingTeam team in teams)
            {
                AddPollingTeam(team);
            }
            if (TeamsChanged != null)
                TeamsChanged(null, null);
        }

        private static void AddPollingTeam(DojoPolling.Models.PollingTeam team)
        {

            SessionTeam sessionTeam = new SessionTeam();
            sessionTeam.id = team.id;
            sessionTeam.Name = team.name;
            sessionTeam.Score = team.score;
            sessionTeam.SetTeamImage(team.imageUrl);
            foreach (var userId in team.users)
            {
                // deviceId is null, so user ids that aren't known learners are skipped rather than
                // created.
                SessionParticipant sessionParticipant = FindParticipant(userId, null);
                if (sessionParticipant != null)
                    sessionTeam.AddParticipant(sessionParticipant);
            }
            Teams.Add(sessionTeam);
        }

        /// <summary>
        /// Team ids are fresh GUIDs because these teams exist only locally, with no server ids.
        /// </summary>
        private static void AddPreviewTeams(DojoPolling.RequestTeam[] newTeams)
        {
            ClearTeams();
            foreach (DojoPolling.RequestTeam team in newTeams)
            {
                SessionTeam sessionTeam = new SessionTeam();
                sessionTeam.id = Guid.NewGuid().ToString();
                sessionTeam.Name = team.name;
                sessionTeam.SetTeamImage(team.imageUrl);
                Teams.Add(sessionTeam);
            }
        }
        /// <summary>
        /// Empties every team and both team boards, moves every learner back into unassigned, and
        /// resets TotalTeamPoints.
        /// </summary>
        private static void ClearTeams()
        {
            teams.ForEach(team => team.Clear());
            teams.Clear();
            teamMVPScoreBoard.Clear();
            teamScoreBoard.Clear();
            Unassigned.Clear();
            foreach (SessionParticipant participant in learners)
                unassigned.AddParticipant(participant);
            TotalTeamPoints = 0;
        }
        /// <summary>
        /// The team is emptied before it is removed from the list.
        /// </summary>
        public static void RemoveTeam(SessionTeam team)
        {
            team.Clear();
            teams.Remove(team);
        }

        public static TWBaseQuestion PollingQuestion
        {
            get { return pollingQuestion; }
            // PollingTime is stamped on every assignment, even with the same question, but
            // PollingChanged fires only on a change and sends the new question as sender.
            set
            {
                PollingTime = DateTime.Now;
                if (pollingQuestion != value)
                {
                    pollingQuestion = value;
                    if (PollingChanged != null)
                        PollingChanged(pollingQuestion, null);
                }
            }
        }

        public static ObservableCollection<TWBaseQuestion> PolledQuestions
        {
            get { return polledQuestions; }
        }
        /// <summary>
        /// A question can be polled more than once under the same guid; this returns the latest
        /// instance, or null when none matches.
        /// </summary>
        public static TWBaseQuestion FindLastQuestionInstance(string guid)
        {
            return polledQuestions.LastOrDefault(test => test.baseModel.guid == guid);
        }

        /// <summary>
        /// Counts instructors and learners together; LearnersCount counts learners only.
        /// </summary>
        public static int ParticipantCount
        {
            get { return instructors.Count + learners.Count; }
        }
        public static int LearnersCount
        {
            get { return learners.Count; }
        }
        /// <summary>
        /// Looks a question up by PollingId; returns null for unknown keys.
        /// </summary>
        public static TWBaseQuestion PolledQuestion(string key)
        {
            if (polledQuestionLookup.ContainsKey(key))
                return polledQuestionLookup[key];
            return null;
        }
        /// <summary>
        /// Only the first question with a given PollingId is kept; later ones with the same id are
        /// ignored.
        /// </summary>
        public static void AddPolledQuestion(TWBaseQuestion question)
        {
            if (!polledQuestionLookup.ContainsKey(question.PollingId))
            {
                polledQuestionLookup.Add(question.PollingId, question);
                polledQuestions.Add(question);
            }
        }
        /// <summary>
        /// Sum of the points of scored questions; in preview it grows in UpdateScores_Preview, and
        /// when connected it is overwritten from the server's leaders.
        /// </summary>
        public static double TotalPoints { get; set; }
        public static int TotalGradedQuestions { get; set; }
        public static double TotalTeamPoints { get; set; }
        public static int TotalTeamGradedQuestions { get; set; }
        public static IList<SessionParticipant> ScoreBoard
        {
            get { return scoreBoard; }
        }
        public static IList<SessionTeam> TeamScoreboard
        {
            get { return teamScoreBoard; }
        }
        public static IList<SessionTeam> TeamMVPScoreboard
        {
            get { return teamMVPScoreBoard; }
        }
        /// <summary>
        /// Returns the cached board when offline or when nothing has been scored since the last
        /// fetch; otherwise it fetches leaders from the server and rebuilds the board.
        /// </summary>
        public static IList<SessionParticipant> UpdatedScoreBoard
        {
            get
            {
                if (!DojoPolling.PollingServer.IsServerConnected || !isScoringDirty)
                    return scoreBoard;
                var leaders = DojoPolling.PollingServer.Instance.GetSessionLeaders();
                TotalPoints = leaders.totalPossiblePoints;
                TotalGradedQuestions = leaders.totalGradedQuestions;
                // The board is rebuilt in server order and holds only the learners the server
                // lists, so anyone missing from that list drops off.
                scoreBoard.Clear();
                foreach (var leader in leaders.participants)
                {
                    // A null deviceId means leaders unknown locally are skipped, not created.
                    var participant = FindParticipant(leader.id, null);
                    if (participant != null)
                    {
                        participant.Score = leader.score;
                        participant.CorrectQuestions = leader.correctQuestions;
                        participant.Rank = leader.rank;
                        scoreBoard.Add(participant);
                    }
                }
                return scoreBoard;
            }
        }
        /// <summary>
        /// The MVP board property below shares the same dirty flag and refresh, so reading both
        /// fetches from the server only once.
        /// </summary>
        public static IList<SessionTeam> UpdatedTeamScoreBoard
        {
            get
            {
                if (!DojoPolling.PollingServer.IsServerConnected || !isTeamScoringDirty)
                    return teamScoreBoard;
                UpdateLiveTeamScoring();
                return teamScoreBoard;
            }
        }

        public static IList<SessionTeam> UpdatedTeamMVPScoreBoard
        {
            get
            {
                if (!DojoPolling.PollingServer.IsServerConnected || !isTeamScoringDirty)
                    return teamMVPScoreBoard;
                UpdateLiveTeamScoring();
                return teamMVPScoreBoard;
            }
        }

        /// <summary>
        /// Rebuilds both team boards from the server's team leaders. Team scores, ranks and leader
        /// lists, and each leader's team score and correct count, are overwritten from the server.
        /// </summary>
        private static void UpdateLiveTeamScoring()
        {
            var leaders = DojoPolling.PollingServer.Instance.GetTeamLeaders();
            // With no data from the server, the old boards and the dirty flag stay as they were.
            if (leaders == null)
                return;
            TotalTeamPoints = leaders.totalPossiblePoints;
            TotalTeamGradedQuestions = leaders.totalGradedQuestions;
            teamMVPScoreBoard.Clear();
            teamScoreBoard.Clear();
            foreach (var leaderTeam in leaders.teams)
            {
                // FindTeam throws if the server reports a team id that has no local team.
                var team = FindTeam(leaderTeam.id);
                team.Score = leaderTeam.score;
                team.Rank = leaderTeam.rank;
                teamScoreBoard.Add(team);

                team.leaders.Clear();
                if (leaderTeam.leaders != null)
                {
                    foreach (var leader in leaderTeam.leaders)
                    {
                        var participant = FindParticipant(leader.userId, null);
                        if (participant != null)
                        {
                            participant.TeamScore = leader.points;
                            participant.TeamCorrectQuestions = leader.correctQuestions;
                            team.leaders.Add(participant);
                        }
                    }
                }
                // Only teams with at least one locally known leader appear on the MVP board, which
                // keeps the server's order.
                if (team.leaders.Count > 0)
                    teamMVPScoreBoard.Add(team);

            }
            // The score board is sorted locally with TeamScoreSorter, so ties fall back to team
            // name.
            teamScoreBoard.Sort(new TeamScoreSorter());
            isTeamScoringDirty = false;
        }

        /// <summary>
        /// Questions that can't be scored, are worth 0 points or were already scored are skipped.
        /// Connected sessions defer to the server by marking the boards dirty, and offline sessions
        /// tally locally.
        /// </summary>
        internal static void UpdateScores(TWBaseQuestion question)
        {
            if (!question.CanScore || question.Points == 0 || question.wasScored)
                return;
            if (DojoPolling.PollingServer.IsServerConnected)
            {
                isScoringDirty = true;
                isTeamScoringDirty = true;
                question.wasScored = true;
            }
            else
            {
                UpdateScores_Preview(question);
            }
        }

        private static void UpdateScores_Preview(TWBaseQuestion question)
        {
            // Only questions registered through AddPolledQuestion are tallied.
            if (PolledQuestion(question.PollingId) == null)
                return;
            SortedList<string, Response> responses = question.GetResponses();
            foreach (string userId in responses.Keys)
            {
                Response response = responses[userId];
                // Responders may be learners or instructors; an id matching neither makes FindUser
                // throw.
                SessionParticipant participant = FindUser(userId, null);
                participant.Score += response.score;
                // Team scores grow only for participants who are on a team.
                if (participant.Team != null)
                    participant.TeamScore += response.score;
                // Only an explicit true counts as correct; false and null (ungraded) do not.
                if (response.isCorrect == true)
                {
                    participant.CorrectQuestions++;
                    if (participant.Team != null)
                        participant.TeamCorrectQuestions++;
                }
            }
            if (question.CanScore)
            {
                TotalGradedQuestions++;
                // Team graded questions are counted only while teams exist, but TotalTeamPoints
                // grows in UpdateTeamScores regardless.
                if (Teams.Count > 0)
                    TotalTeamGradedQuestions++;
            }
            // Order matters: UpdateRanks needs the board sorted by score, and
            // UpdateTeamMVPs_Preview walks the teamScoreBoard that UpdateTeamRanks rebuilds.
            scoreBoard.Sort(new ScoreSorter());
            UpdateRanks();
            UpdateTeamScores(question);
            UpdateTeamRanks();
            UpdateTeamMVPs_Preview();
            question.wasScored = true;
            TotalPoints += question.Points;
        }

        /// <summary>
        /// For each team, the members sharing the highest TeamScore become its leaders.
        /// </summary>
        private static void UpdateTeamMVPs_Preview()
        {
            teamMVPScoreBoard.Clear();
            if (teams.Count > 0)
            {
                teamScoreBoard.ForEach(team =>
                {
                    // topScore starts at 0, so members with a negative TeamScore are never
                    // leaders. If nobody is above 0, every member at 0 is a leader; for example,
                    // team scores 0, 3, 3 give the two 3s.
                    double topScore = 0;
                    List<SessionParticipant> teamLeaders = new List<SessionParticipant>();
                    foreach (SessionParticipant participant in team.Participants.AsEnumerable())
                    {
                        if (participant.TeamScore == topScore)
                            teamLeaders.Add(participant);
                        else if (participant.TeamScore > topScore)
                        {
                            topScore = participant.TeamScore;
                            teamLeaders.Clear();
                            teamLeaders.Add(participant);
                        }
                    }
                    team.leaders.Clear();
                    teamLeaders.ForEach(leader => team.leaders.Add(leader));
                    if (teamLeaders.Count > 0)
                        TeamMVPScoreboard.Add(team);
                });
                // Teams are ordered by their leader's score, then by rank, name and leader name.
                teamMVPScoreBoard.Sort(new MVPSorter());
            }
        }

        /// <summary>
        /// Gives competition ranks over the score-sorted board, where tied scores share a rank and
        /// the next rank skips ahead. For example, scores 10, 10, 7, 0 get ranks 1, 1, 3, 4.
        /// </summary>
        private static void UpdateRanks()
        {
            int rank = 1;
            double lastScore = 0;
            int index = 0;
            foreach (SessionParticipant participant in scoreBoard)
            {
                index++;
                if (lastScore != participant.Score)
                {
                    lastScore = participant.Score;
                    rank = index;
                }
                participant.Rank = rank;
            }
            // lastScore is now the last entry's score. If that is not 0, nobody on the board has
            // zero, and ZeroRank goes below everyone (participant count + 1). Otherwise it is the
            // zero group's rank; for example, 10, 7, 0 gives ZeroRank 3.
            if (lastScore != 0)
            {
                ZeroRank = participants.Count + 1;
            }
            else
                ZeroRank = rank;
        }
        /// <summary>
        /// Gives dense ranks, where each new score adds one; for example, team scores 9, 9, 5 get
        /// ranks 1, 1, 2.
        /// </summary>
        private static void UpdateTeamRanks()
        {
            // teamScoreBoard is replaced with a new list, so a list obtained earlier from
            // TeamScoreboard no longer changes.
            teamScoreBoard = new List<SessionTeam>(teams);
            teamScoreBoard.Sort(new TeamScoreSorter());
            int rank = 0;
            double lastScore = -1;
            teamScoreBoard.ForEach(team =>
            {
                if (lastScore != team.Score)
                {
                    rank++;
                    lastScore = team.Score;
                }
                team.Rank = rank;
            });
        }

        /// <summary>
        /// Each team scores the question itself; TotalTeamPoints grows by the question's points
        /// once, not once per team.
        /// </summary>
        private static void UpdateTeamScores(TWBaseQuestion question)
        {
            TotalTeamPoints += question.Points;
            teams.ForEach(team =>
            {
                team.ScoreQuestion(question);
            });
        }

        /// <summary>
        /// Rebuilds local state from the server after a (re)connect. It covers session details,
        /// participants, polled questions with their responses, and teams. Known participants are
        /// updated rather than duplicated.
        /// </summary>
        public static void Recovery()
        {
            logger.Log(NLog.LogLevel.Trace, "Started Recovery");
            try
            {
                details = PollingServer.Instance.GetSessionDetails();
                PollingServer.Instance.GetParticipants().ForEach(participant => AddParticipant(participant));
                // Slide history is replayed only when there is no local question or it isn't the
                // server's last polled one.
                if (PollingQuestion == null || details.lastPolledQuestionId != PollingQuestion.PollingId)
                    PollingServer.Instance.GetSlideHistory().ForEach(slide => RecoverSlide(slide));

                // If the server is still polling but no question is open locally, polling of the
                // server's last question is ended.
                if (PollingQuestion == null && details.state == SessionState.PRESENTATION_POLLING)
                    PollingServer.Instance.EndPolling(true, details.lastPolledQuestionId);
                if (details.teamsEnabled)
                    RecoverTeams();
                else
                    ClearTeams();
                logger.Log(NLog.LogLevel.Trace, "Finished Recovery");
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so recovery can stop partway, with earlier
                // steps already applied.
                logger.Log(NLog.LogLevel.Error, "Failed to recovery session information");
                logger.Error(e);
            }
        }

        /// <summary>
        /// Rebuilds one polled question and its stored responses, then recalculates its results;
        /// slides already known locally are skipped. The return value is true in every case.
        /// </summary>
        private static bool RecoverSlide(DojoPolling.Models.SlideInstance slide)
        {
            // This check finds the question only if the built question's PollingId equals
            // slide.questionId, since AddPolledQuestion keys by PollingId.
            if (!polledQuestionLookup.ContainsKey(slide.questionId))
            {
                DojoPolling.Models.Questions.BaseQuestion baseQuestion = PollingServer.Instance.GetPolledSlide(slide.questionId);
                TWBaseQuestion question = TWBaseQuestion.BuildQuestion(baseQuestion);
                // A slide that can't be built into a question is skipped.
                if (question != null)
                {
                    AddPolledQuestion(question);

                    List<DojoPolling.DojoResponse> responses = PollingServer.Instance.GetSlideResponses(slide.questionId);

                    // Hot-spot answers are point responses, so they go through the hot-spot
                    // question; all other types take string responses. Responses with no data are
                    // skipped.
                    if (baseQuestion.type == PollingQuestionType.HOT_SPOT)
                    {
                        TWHotSpotQuestion hsQuestion = (TWHotSpotQuestion)question;
                        responses.ForEach(response =>
                        {
                            if (response.pointResponse != null)
                                hsQuestion.AddPointResponse(response.userId, response.deviceId, response.pointResponse);

                        });
                    }
                    else
                    {
                        responses.ForEach(response =>
                        {
                            if (response.responses != null)
                                question.AddResponse(response.userId, response.deviceId, response.responses);
                        });
                    }
                    question.RecalculateResults();
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the local teams with the server's teams, then pulls live team scores and
        /// leaders.
        /// </summary>
        private static void RecoverTeams()
        {
            ClearTeams();
            foreach (var team in PollingServer.Instance.GetSessionTeams())
            {
                AddPollingTeam(team);
            }
            // The teams were just added from the same server, so FindTeam here matches the ids
            // UpdateLiveTeamScoring reports.
            UpdateLiveTeamScoring();
        }

        public static int UnreadChat
        {
            get { return unreadChat; }
            // UnreadChatChanged fires only when the count actually changes.
            set
            {
                if (unreadChat != value)
                {
                    unreadChat = value;
                    if (UnreadChatChanged != null)
                        UnreadChatChanged(value);
                }
            }
        }

        public static ObservableCollection<ChatMessage> ChatMessages
        {
            get { return chatMessages; }
        }

        public static void AddChatMessage(DojoPolling.Models.Messages.SessionChatMessage chatMessage)
        {
            chatMessages.Add(new ChatMessage(chatMessage));
            // The unread count goes up only while chat isn't being observed; it goes through the
            // setter, so listeners are notified.
            if (!ChatObserved)
                UnreadChat++;
        }

        public static void AddChatMessage(string id, string message)
        {
            ChatMessage chatMessage = new ChatMessage();
            // With a null deviceId, an id that matches no learner and not exactly one instructor
            // makes FindUser throw.
            chatMessage.Sender = FindUser(id, null);
            chatMessage.Message = message;
            chatMessages.Add(chatMessage);
            if (!ChatObserved)
                UnreadChat++;
        }
    }
}
