/*
 * Coordinates two sources of poll responses: hardware receivers, which can forward answers to a
 * remote poll server, and a simulator that invents participants and answers. Sources holds the
 * on/off flags and passes OpenPolling and ClosePolling on to whichever sources are switched on, so
 * a source has to be started before polling is opened. ReceiverSource tracks the attached
 * receivers, sets their polling mode from the open question's type, and submits their responses
 * upstream. Simulated fills PollingSession with participants. Then, on a 100 ms timer routed
 * through Sources.syncContext, it adds chat messages and random answers to the open question.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EvdeVio;
using ValvoTia.Session;
using TWQuestion = ValvoTia.ZenriVex;
using PollingSources.RemotePoll;

namespace PollingSources
{
    /// <summary>
    /// Enabling and Disabling the Sources will start and stop the detection of receivers.
    /// Opening and Closing the Polling will start and stop the response capture.
    /// </summary>
    public static class Sources
    {
        /// <summary>
        /// Set by StartSimulation and cleared by EndSimulation. OpenPolling and ClosePolling only
        /// reach Simulated while this is true.
        /// </summary>
        private static bool useSimulation = false;
        /// <summary>
        /// Set by StartReceivers and cleared by StopReceivers. It controls whether OpenPolling and
        /// ClosePolling reach ReceiverSource.
        /// </summary>
        private static bool useReceivers = false;

        /// <summary>
        /// Simulated.ResponseTimer_Tick sends its work through this context. OpenPolling must
        /// therefore store it before simulated polling runs.
        /// </summary>
        public static SynchronizationContext syncContext = null;

        public static bool UsingSimulation
        {
            get { return useSimulation; }
        }

        public static bool UsingReceivers
        {
            get { return useReceivers; }
        }

        public static bool UsingRemotePoll
        {
            get { return ReceiverSource.UsingRemotePoll; }
        }

        /// <summary>
        /// Receivers are enabled even if joining the session failed, because ReceiverSource
        /// swallows the join exception. In that case usingRemotePoll stays false and incoming
        /// responses are dropped.
        /// </summary>
        public static void StartRemotePoll(String joinCode)
        {
            ReceiverSource.StartRemotePoll(joinCode);
            StartReceivers();
        }

        /// <summary>
        /// Only leaves the session. The receivers stay enabled and useReceivers stays true.
        /// </summary>
        public static void StopRemotePoll()
        {
            ReceiverSource.StopRemotePoll();
        }

        /// <summary>
        /// Enable attaches the receivers but does not start polling. Polling starts in OpenPolling,
        /// or for a receiver added later, in TTDevices_AddedReceiver.
        /// </summary>
        public static void StartReceivers()
        {
            useReceivers = true;
            ReceiverSource.Enable();
        }

        public static void StopReceivers()
        {
            // Polling is ended before Disable removes the handlers, so receivers get EndPolling
            // while still in the list.
            useReceivers = false;
            ReceiverSource.ClosePolling();
            ReceiverSource.Disable();
        }

        public static void StartSimulation(int simulationCount)
        {
            useSimulation = true;
            // GenerateDevices returns early if devices already exist. A second call with a
            // different count keeps the first set until EndSimulation clears it.
            Simulated.GenerateDevices(simulationCount);
        }

        public static void EndSimulation()
        {
            useSimulation = false;
            // Stopping the timer before Clear means no tick runs against a cleared device list.
            // Clear lets the next StartSimulation generate devices again.
            Simulated.ClosePolling();
            Simulated.Clear();
        }

        /// <summary>
        /// The flags are checked on each call. If both are set, the simulator and the receivers
        /// poll side by side.
        /// </summary>
        public static void OpenPolling(SynchronizationContext syncObject)
        {
            syncContext = syncObject;

            if (useSimulation)
            {
                Simulated.OpenPolling();
            }
            if (useReceivers)
            {
                ReceiverSource.OpenPolling();
            }
        }

        /// <summary>
        /// Leaves the flags as they are, so a later OpenPolling resumes the same sources without
        /// starting them again.
        /// </summary>
        public static void ClosePolling()
        {
            if (useSimulation)
            {
                Simulated.ClosePolling();
            }
            if (useReceivers)
            {
                ReceiverSource.ClosePolling();
            }
        }
    }

    /// <summary>
    /// Holds the attached receivers and one shared PollMode object. OpenPolling and ClosePolling
    /// change the mode, and receivers added later start in whatever mode is current.
    /// </summary>
    public static class ReceiverSource
    {
        /// <summary>
        /// This determines if we will use the local connected receivers - or IP based Remote Poll receivers for poll collation.
        /// </summary>
        private static bool usingRemotePoll = false;

        public static bool UsingRemotePoll
        {
            get { return usingRemotePoll; }
        }

        public static void Enable()
        {
            // Removing the handler before adding it means repeated Enable calls leave a single
            // AddedReceiver subscription.
            TTDevices.Initialize(null);
            TTDevices.AddedReceiver -= TTDevices_AddedReceiver;
            TTDevices.AddedReceiver += TTDevices_AddedReceiver;

            // The list is replaced with the receivers found now. Handlers are added to each one so
            // responses and removals are tracked.
            receivers = TTDevices.GetExistingReceivers();
            receivers.ForEach(delegate(Receiver receiver)
            {
                receiver.Response += Receiver_Response;
                receiver.Feedback += Receiver_Feedback;
                receiver.Removed += Receiver_Removed;
            }
            );
        }

        private static PollingSources.RemotePoll.RemotePollServer remotePollServer = null;

        /// <summary>
        /// Clearing the flag first makes Receiver_Response stop submitting before the server is
        /// terminated.
        /// </summary>
        internal static void StopRemotePoll()
        {
            usingRemotePoll = false;
            PollingSources.RemotePoll.RemotePollServer.Terminate();
        }

        internal static void StartRemotePoll(String joinCode)
        {
            // The server must be initialised before Instance is used to join.
            PollingSources.RemotePoll.RemotePollServer.Initialize(PelriZa.Account.TorveFen.RemotePollServer, PelriZa.JalraTix.CleanInstance);
            try
            {
                PollingSources.RemotePoll.RemotePollServer.Instance.JoinSession(joinCode);
                // Set only after JoinSession returns normally. If it throws, the flag keeps its
                // previous value and the exception goes no further.
                usingRemotePoll = true;
            }
            catch (Exception)
            { 

            }
        }

        /// <summary>
        /// Handlers are removed from every receiver still in the list, so their later events no
        /// longer reach this class.
        /// </summary>
        public static void Disable()
        {
            TTDevices.Terminate();
            TTDevices.AddedReceiver -= TTDevices_AddedReceiver;

            receivers.ForEach(delegate(Receiver receiver)
            {
                receiver.Response -= Receiver_Response;
                receiver.Feedback -= Receiver_Feedback;
                receiver.Removed -= Receiver_Removed;
            }
            );
        }

        /// <summary>
        /// A receiver plugged in mid-session gets the same handlers and starts in the current
        /// pollMode. That mode is the open question's mode, or Off after ClosePolling.
        /// </summary>
        private static void TTDevices_AddedReceiver(Receiver source)
        {
            receivers.Add(source);
            source.Response += Receiver_Response;
            source.Feedback += Receiver_Feedback;
            source.Removed += Receiver_Removed;
            source.StartPolling(pollMode);
        }

        /// <summary>
        /// Receivers are removed only for a non-null source. The handlers are taken off before the
        /// list entry, so a removed device raises nothing further here.
        /// </summary>
        private static void Receiver_Removed(Device source)
        {
            if (source != null)
            {
                // The cast holds because this handler is attached only to Receiver objects.
                Receiver receiver = (Receiver)source;
                receiver.Removed -= Receiver_Removed;
                receiver.Response -= Receiver_Response;
                receiver.Feedback -= Receiver_Feedback;
                receivers.Remove(receiver);
            }
        }

        private static void Receiver_Feedback(FeedbackEventArgs e)
        {
            throw new NotSupportedException();
        }
        
        private static void Receiver_Response(ResponseEventArgs e)
        {
            // Responses that arrive when no question is open, or no remote session is joined, are dropped.
            if (PollingSession.PollingQuestion != null && usingRemotePoll)
            {
                String[] response;
                // The question type only decides whether to forward. Every forwarded type sends
                // the single response string as a one-element array.
                switch (PollingSession.PollingQuestion.QuestionType)
                {
                    case TWQuestion.TWQuestionType.MultipleChoice:
                        response = new String[] { e.Response };
                        break;

                    case TWQuestion.TWQuestionType.HotSpot:
                        // HotSpot answers are never submitted upstream.
                        return; // For now, we are just going to not transmit these up.

                    default:
                        response = new String[] { e.Response };
                        break;
                }
                var subResponse = new List<PollingSources.RemotePoll.Models.SubmitResponse>();
                subResponse.Add(new PollingSources.RemotePoll.Models.SubmitResponse {
                    deviceId = e.DeviceId,
                    responses = response,
                    elapsedTime = (int)(DateTime.Now - PollingSession.PollingTime).TotalMilliseconds
                });
                // One SubmitResponse per received answer. Nothing is batched.
                PollingSources.RemotePoll.RemotePollServer.Instance.SubmitResponsesSession(subResponse);
            }
        }

        /// <summary>
        /// Open the Polling mechanism for the receivers.
        /// </summary>
        internal static void OpenPolling()
        {
            /// Turn on the polling mechanism based on the type of question.
            if (PollingSession.PollingQuestion != null)
            {
                // Maps the question type to a receiver polling mode. Numeric and short-answer
                // questions use their own modes, and unlisted types fall back to Off.
                switch (PollingSession.PollingQuestion.QuestionType)
                {
                    case TWQuestion.TWQuestionType.MultipleChoice:
                        pollMode.Mode = Receiver.PollingModes.MultipleChoice;
                        break;

                    case TWQuestion.TWQuestionType.HotSpot:
                        // Returns before any receiver is started, leaving pollMode as it was.
                        return; // We don't support these at the moment.

                    case TWQuestion.TWQuestionType.NumericResponse:
                        pollMode.Mode = Receiver.PollingModes.Numeric;
                        break;

                    case TWQuestion.TWQuestionType.ShortAnswer:
                        pollMode.Mode = Receiver.PollingModes.TextResponse;
                        break;

                    default:
                        // Receivers still get StartPolling, but with Off as the mode.
                        pollMode.Mode = Receiver.PollingModes.Off;
                        break;
                }

                // Every receiver gets the same PollMode object, whose Mode was just set.
                receivers.ForEach(delegate(Receiver receiver)
                {
                    receiver.StartPolling(pollMode);
                });
            }
        }

        /// <summary>
        /// Close the Polling mechanism for the receivers.
        /// </summary>
        internal static void ClosePolling()
        {
            /// Turn off the polling mechanism.
            pollMode.Mode = Receiver.PollingModes.Off;
            receivers.ForEach(delegate(Receiver receiver)
            {
                receiver.EndPolling();
            }
            );
        }
        
        /// <summary>
        /// Filled by Enable and TTDevices_AddedReceiver, and trimmed by Receiver_Removed.
        /// </summary>
        private static List<Receiver> receivers = new List<Receiver>();

        /// <summary>
        /// Shared across all receivers. It stays Off until OpenPolling sees a question type with a
        /// matching mode.
        /// </summary>
        private static PollMode pollMode = new PollMode(Receiver.PollingModes.Off);
    }

    /// <summary>
    /// Fabricates a class of participants and drives random answers into the open question. It uses
    /// the static state below, which lives until Clear or ClosePolling resets it.
    /// </summary>
    static class Simulated
    {
        /// <summary>
        /// GUEST ID used for a guest login.
        /// </summary>
        private static readonly string GUEST_USER_ID = Guid.NewGuid().ToString();

        /// <summary>
        /// Created by OpenPolling only when null, and set back to null by ClosePolling. At most one
        /// timer runs at a time.
        /// </summary>
        private static System.Timers.Timer responseTimer = null;

        /// <summary>
        /// Rebuilt on each OpenPolling, so response times and chat flags start fresh for each
        /// question.
        /// </summary>
        private static List<DeviceResponse> devices;

        private static Random random = new Random();

        /// <summary>
        /// The simulated device ids "1" to N. Null means GenerateDevices has to run again.
        /// </summary>
        private static List<String> _defaultDevices;

        private static String[] shortAnswerResponses = new String[] { "Red", "Blue", "Yellow", "Green", "Purple",
                                                                       "Black", "Brown", "Gray", "Olive", "Maroon",
                                                                       "White", "Orange", "Teal" };

        public static void Clear()
        {
            _defaultDevices = null;
        }

        /// <summary>
        /// Zero or a negative count adds only the instructor participant and leaves the device list
        /// empty.
        /// </summary>
        public static void GenerateDevices(int simulationCount)
        {
            if (_defaultDevices != null) return;

            //This pushes everything off.  Sources manages the state for simulation and live devices
            PollingSession.Clear();
            
            //If we are simulating scoring - we will need a user for scoring.
            _defaultDevices = new List<String>();

            // Sorting is paused during the bulk adds and switched back on at the end.
            PollingSession.EnableSortByName = false;

            //Add me
            var me = new DojoPolling.Models.Participant();
            if (PelriZa.AuthenticationModule.MyAccount != null)
            {
                me.userId = PelriZa.AuthenticationModule.MyAccount.LorvoniaId;
                me.firstName = PelriZa.AuthenticationModule.MyAccount.FirstName;
                me.lastName = PelriZa.AuthenticationModule.MyAccount.LastName;
                me.email = PelriZa.AuthenticationModule.MyAccount.Email;
            }
            else
            {
                me.userId = GUEST_USER_ID;
                me.firstName = "Guest";
                me.lastName = "Instructor";
                me.email = "guest.instructor@mivirix.com";
            }
            // The instructor is added as presenter, and MyId points at it so the session knows
            // which participant is local.
            me.courseRole = DojoPolling.Enums.CourseRole.INSTRUCTOR;
            me.presenter = true;
            PollingSession.MyId = me.userId;

            PollingSession.AddParticipant(me);

            for (int i = 1; i <= simulationCount; i++)
            {
                _defaultDevices.Add(i.ToString());

                var participant = new DojoPolling.Models.Participant();
                participant.userId = i.ToString();
                // Names cycle through NameData by index; for example, with ten first names,
                // devices 3 and 13 share a first name.
                participant.firstName = NameData.firstNames[i % NameData.firstNames.Length];
                participant.lastName = NameData.lastNames[i % NameData.lastNames.Length];
                // The email is built from the lower-cased first and last names joined with no
                // separator.
                participant.email = participant.firstName.ToLower() + participant.lastName.ToLower() + "@mivirix.com";

                PollingSession.AddParticipant(participant);
            }

            PollingSession.EnableSortByName = true;
        }

        /// <summary>
        /// Per-device state for one open poll. ResponseTime is when the device next answers.
        /// HasChatted limits it to one chat message. Response holds its current multiple-choice
        /// selections.
        /// </summary>
        public class DeviceResponse
        {
            public String DeviceId;
            public DateTime ResponseTime;
            public Boolean HasChatted;
            public List<String> Response = new List<string>();

            public DeviceResponse(String device, DateTime time)
            {
                DeviceId = device;
                ResponseTime = time;
            }
        }

        public static void OpenPolling()
        {
            devices = new List<DeviceResponse>();
            // Requires GenerateDevices to have filled _defaultDevices. After Clear the list is
            // null.
            foreach (String device in _defaultDevices)
            {
                // Each device first answers at a random point within 5 seconds of opening.
                devices.Add(new DeviceResponse(device, DateTime.Now.AddMilliseconds(random.NextDouble() * 5000)));
            }
            // Reopening while the timer runs only resets the devices. No second timer is started.
            if (responseTimer == null)
            {
                responseTimer = new System.Timers.Timer();
                responseTimer.Interval = 100;

                responseTimer.Elapsed += ResponseTimer_Tick;
                responseTimer.Start();
            }
        }

        public static void ClosePolling()
        {
            if (responseTimer != null)
            {
                responseTimer.Stop();
                // The handler is removed and the field set to null, so the next OpenPolling builds
                // a fresh timer.
                responseTimer.Elapsed -= ResponseTimer_Tick;
                responseTimer = null;
            }
        }

        private static void ResponseTimer_Tick(object sender, EventArgs e)
        {
            /// Post this to the synchronization context in case we need to update anything in the primary thread.
            Sources.syncContext.Send(new SendOrPostCallback((_) =>
            {
                if (PollingSession.PollingQuestion != null)
                {
                    foreach (DeviceResponse deviceResponse in devices)
                    {
                        // Once a device's answer time has passed, it chats once, but only if it is
                        // still a participant in the session.
                        if (!deviceResponse.HasChatted && deviceResponse.ResponseTime < DateTime.Now)
                            {
                            if (PollingSession.FindParticipant(deviceResponse.DeviceId, deviceResponse.DeviceId) != null)
                            {
                            PollingSession.AddChatMessage(deviceResponse.DeviceId, "I\'m responding!");
                                deviceResponse.HasChatted = true;
                            }
                        }
                    }

                    // Counts every device visited, not only the ones that answered, so it acts as
                    // the device's position in the list.
                    int totalResponses = 0;
                    switch (PollingSession.PollingQuestion.QuestionType)
                    {
                        case TWQuestion.TWQuestionType.MultipleChoice:
                            TWQuestion.TWMultipleChoiceQuestion mcq = (TWQuestion.TWMultipleChoiceQuestion)PollingSession.PollingQuestion;

                            foreach (DeviceResponse deviceResponse in devices)
                            {
                                if (deviceResponse.ResponseTime < DateTime.Now)
                                {
                                    // Picks a choice number from 1 to the answer count; for
                                    // example, 4 answers give "1" to "4".
                                    String answer = ((random.Next() % mcq.answers.Count) + 1).ToString();
                                    // A choice the device already holds is not submitted again,
                                    // but the device is still rescheduled below.
                                    if (!deviceResponse.Response.Contains(answer))
                                    {
                                        deviceResponse.Response.Add(answer);
                                        // Drops the oldest selections until the limit fits; for
                                        // example, with a limit of 1, ["2"] plus "3" becomes
                                        // ["3"].
                                        while (deviceResponse.Response.Count > mcq.ResponseLimit)
                                        {
                                            deviceResponse.Response.RemoveAt(0);
                                        }
                                        // The device's whole current selection is submitted each
                                        // time, not just the new choice.
                                        mcq.AddResponse(deviceResponse.DeviceId, deviceResponse.DeviceId, deviceResponse.Response.ToArray());
                                    }
                                    // Only devices at positions 0, 20, 40 and so on keep
                                    // answering, within 5 seconds each time. For example, 45
                                    // devices give 3 repeat responders.
                                    if ((totalResponses % 20) == 0)
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds(random.NextDouble() * 5000);
                                    }
                                    else
                                    {
                                        // 3,600,000 ms × 24 is 86,400,000 ms, or 24 hours. In
                                        // practice the other devices answer only once per poll.
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds((double)3600000u * 24);
                                    }
                                }
                                totalResponses++;
                            }
                            break;

                        case TWQuestion.TWQuestionType.ShortAnswer:
                            TWQuestion.TWShortAnswerQuestion saq = (TWQuestion.TWShortAnswerQuestion)PollingSession.PollingQuestion;
                            
                            foreach (DeviceResponse deviceResponse in devices)
                            {
                                if (deviceResponse.ResponseTime < DateTime.Now)
                                {
                                    // Each answer is one colour picked at random from
                                    // shortAnswerResponses.
                                    saq.AddResponse(deviceResponse.DeviceId, deviceResponse.DeviceId, 
                                        new String[] { shortAnswerResponses[random.Next() % shortAnswerResponses.Length] });

                                    if ((totalResponses % 20) == 0)
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds(random.NextDouble() * 5000);
                                    }
                                    else
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds((double)3600000u * 24);
                                    }
                                }
                                totalResponses++;
                            }
                            break;

                        case TWQuestion.TWQuestionType.NumericResponse:
                            TWQuestion.TWNumericResponseQuestion nrq = (TWQuestion.TWNumericResponseQuestion)PollingSession.PollingQuestion;

                            foreach (DeviceResponse deviceResponse in devices)
                            {
                                if (deviceResponse.ResponseTime < DateTime.Now)
                                {
                                    // Each answer is a number from "1" to "10".
                                    nrq.AddResponse(deviceResponse.DeviceId, deviceResponse.DeviceId, 
                                        new String[] { ((random.Next() % 10) + 1).ToString() });

                                    if ((totalResponses % 20) == 0)
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds(random.NextDouble() * 5000);
                                    }
                                    else
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds((double)3600000u * 24);
                                    }
                                }
                                totalResponses++;
                            }
                            break;

                        case TWQuestion.TWQuestionType.HotSpot:
                            TWQuestion.TWHotSpotQuestion hsq = (TWQuestion.TWHotSpotQuestion)PollingSession.PollingQuestion;

                            foreach (DeviceResponse deviceResponse in devices)
                            {
                                if (deviceResponse.ResponseTime < DateTime.Now)
                                {
                                    // An "x, y" pair, each from 0 to 100, formatted with the
                                    // invariant culture so the decimal point is '.'; for example,
                                    // "12.5, 87.25".
                                    hsq.AddResponse(deviceResponse.DeviceId, deviceResponse.DeviceId,
                                        new String[] { (random.NextDouble() * 100).ToString(CultureInfo.InvariantCulture) + ", " + (random.NextDouble() * 100).ToString(CultureInfo.InvariantCulture) });

                                    if ((totalResponses % 20) == 0)
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds(random.NextDouble() * 5000);
                                    }
                                    else
                                    {
                                        deviceResponse.ResponseTime = DateTime.Now.AddMilliseconds((double)3600000u * 24);
                                    }
                                }
                                totalResponses++;
                            }
                            break;

                        // Other question types get chat messages but no answers.
                        default:
                            break;
                    }
                }
                else
                {
                    // With no open question the timer is stopped. The next OpenPolling creates a
                    // new one.
                    ClosePolling();
                }
            }), null);
        }
    }
}
