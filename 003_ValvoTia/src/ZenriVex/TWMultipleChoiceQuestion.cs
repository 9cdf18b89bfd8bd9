/*
 * Models a multiple-choice or multiple-select question with up to ten answers. Clients send answer
 * positions as digit strings, where "1" to "9" pick answers one to nine and "0" picks the tenth;
 * IsValid checks them, and the base class stores one Response per user. GenerateResults chooses
 * the single- or multiple-response path from ResponseLimit. Each path tallies how often every
 * answer was picked under responseLock and, on the final pass, scores each response by flat or
 * advanced scoring. GenerateResults_FromCounts then turns the tallies into labeled results.
 * ResponseWareQuestion exports the answers with the same digit codes and bullet labels.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Net;
using DojoPolling.Models.Questions;
using ValvoTia.Session;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;

#endregion

namespace ValvoTia.ZenriVex
{
  /// <summary>
  ///   TWMultipleChoiceQuestion V2 object to be converted into model objects
  /// </summary>
  public class TWMultipleChoiceQuestion : TWBaseQuestion
  {
        #region Members

        /// <summary>
        /// Backing model; bullet style, scoring mode and answers are read from it and written to it
        /// directly.
        /// </summary>
        internal TWMultipleChoiceQuestionModel data;

        public static string ANSWER_FONT = "Tahoma";
        public static string ANSWER_FONT_SIZE = "22";

        #endregion

        #region Constructors

        public TWMultipleChoiceQuestion(ValvoTia.ZenriVex.Models.TWMultipleChoiceQuestionModel questionData) 
        {
            data = questionData;
        }

        #endregion

        #region Methods and Properties

        #region Bullet Properties

        /// <summary>
        /// Each list starts with an empty entry so that answer n takes label n; ten labels cover
        /// the ten possible answers.
        /// </summary>
        public static string[] ALPHA_UPPER_BULLETS = { "", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
        public static string[] ALPHA_LOWER_BULLETS = { "", "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" };
        public static string[] NUMERIC_BULLETS = { "", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
        public static string[] ZERO_BULLETS = { "", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

        /// <summary>
        /// Static lookup for any given style; BULLETS does the same for this question's own style.
        /// </summary>
        public static string[] GetBULLETS(TWBulletStyle bulletStyle)
        {
            switch (bulletStyle)
            {
                case TWBulletStyle.Alpha_Upper:
                    return ALPHA_UPPER_BULLETS;
                case TWBulletStyle.Alpha_Lower:
                    return ALPHA_LOWER_BULLETS;
                case TWBulletStyle.Numeric:
                    return NUMERIC_BULLETS;
                case TWBulletStyle.Zero_Based:
                    return ZERO_BULLETS;
                default:
                    return ALPHA_UPPER_BULLETS;
            }
        }

        public string[] BULLETS
        {
            get
            {
                switch (data.BulletStyle)
                {
                    case TWBulletStyle.Alpha_Upper:
                        return ALPHA_UPPER_BULLETS;
                    case TWBulletStyle.Alpha_Lower:
                        return ALPHA_LOWER_BULLETS;
                    case TWBulletStyle.Numeric:
                        return NUMERIC_BULLETS;
                    case TWBulletStyle.Zero_Based:
                        return ZERO_BULLETS;
                    default:
                        return ALPHA_UPPER_BULLETS;
                }
            }
        }

        #endregion

        public override bool CanScore
        {
            get
            {
                if (Anonymous)
                    return false;
                else
                    return HasCorrect;
            }
        }

        public override bool UseAdvancedScoring
        {
            get
            {
                // Kept as text in the model; unparseable text reads as false, and writes store
                // "True" or "False".
                return data.showadvancedscoring.ToBoolean();
            }
            set
            {
                data.showadvancedscoring = value.ToLorvoniaBoolean();
            }
        }

        /// <summary>
        /// Does the multiple choice have a correct answer
        /// </summary>
        public override bool HasCorrect
        {
            get
            {
                // True as soon as any answer is marked Correct; with no correct answer the
                // question cannot score.
                foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in answers)
                {
                    if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
                        return true;
                }
                return false;
            }
        }  
                
    public TWBulletStyle bulletStyle
    {
        get
        {
            return data.BulletStyle;
        }
        set
        {
            data.BulletStyle = value;
        }
    }

    /// <summary>
    ///   AddsValue raised by the client to the question.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="userId">The user id.</param>
    /// <param name="device">The device.</param>
    public override void AddResponse(string userId, string deviceId, string[] response)
    {
      base.AddResponse(userId, deviceId, response);
    }

    public override int ResponderCount
    {
      get
      {
        return responses.Count;
      }
    }

    public override void ClearResponse(string deviceId)
    {
      base.ClearResponse(deviceId);
    }

    protected override TWResults GenerateResults(bool isFinal)
    {
      TWResults r;

      // ResponseLimit is 1 whenever the model limit is 0 or 1, so those questions take the
      // single-response path.
      if (ResponseLimit == 1)
      {
        r = GenerateResults_SingleResponse(isFinal);
        // responderCount is the number of users with a stored entry, which for multiple select can
        // be lower than the summed picks.
        r.responderCount = responses.Count;
      }
      else
      {
        r = GenerateResults_MultipleResponse(isFinal);
        r.responderCount = responses.Count;
      }

      return r;
    }

    /// <summary>
    /// counts must hold one slot per answer in model order; answer i gets the label BULLETS[i + 1]
    /// and the count counts[i].
    /// </summary>
    private TWResults GenerateResults_FromCounts(int[] counts)
    {
      TWResults r = new TWResults();
      int counter = 0;
      

        r.responseCount = 0;

      foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in data.answers.answer)
      {
        TWResults.TWResult rs = new TWResults.TWResult(answer.answertext, BULLETS[counter + 1], counts[counter]);
        r.results.Add(rs);

            rs.guid = answer.guid;

        if (answer.valuetype == TWQuestionModel.TTValueType.Correct)
        {
          rs.isCorrect = true;
          r.hasCorrect = true;
        }

        // responseCount sums picks, not people: three users who each choose two answers give 6.
        r.responseCount = r.responseCount + counts[counter];  //aggreage all of the responses

        counter++;
      }

      return r;
    }

    private TWResults GenerateResults_MultipleResponse(bool isFinal)
    {
      // Slot i belongs to answer i; the digit mapping below turns "3" into slot 2 and "0" into
      // slot 9.
      int[] counts = new int[data.answers.answer.Count];

      responseLock.WaitOne();
      try
      {
        bool hasCorrect = HasCorrect;
        foreach (string userid in responses.Keys)
        {
          //Increment all of the responses for this student
          string[] responseValues = responses[userid].response;

          if (isFinal)
          {
            // A response is correct only if it picked at least one answer and every pick is a
            // Correct answer. sc adds up the points of all picked answers for advanced scoring.
            bool score = responseValues.Length != 0;
            double sc = 0;
            foreach (string responseValue in responseValues)
            {
              int index = Convert.ToInt32(responseValue) == 0 ? 9 : (Convert.ToInt32(responseValue) - 1);
              if (index < counts.Length)
                counts[index]++;

              score = score && answers[index].valuetype == TWQuestionModel.TTValueType.Correct;
              sc += answers[index].points;
            }

            // When no answer is correct, no response is marked or scored. With advanced scoring,
            // the summed answer points replace the flat Points or IncorrectPoints score.
            if (hasCorrect)
            {
              responses[userid].isCorrect = score;
              responses[userid].score = score ? Points : IncorrectPoints;
              if (UseAdvancedScoring)
              {
                  responses[userid].score = sc;
              }
            }
          }
          else
          {
            // Before the final pass only advanced scoring stores a running score; correctness and
            // flat scores are left as they were.
            double score = 0;
            foreach (string responseValue in responseValues)
            {
              int index = Convert.ToInt32(responseValue) == 0 ? 9 : (Convert.ToInt32(responseValue) - 1);
              if (index < counts.Length)
              {
                counts[index]++;
                score += answers[index].points;
              }
            }

            if (UseAdvancedScoring)
            {
              responses[userid].score = score;
            }
          }
        }
      }
      finally
      {
        responseLock.Release();  // release lock
      }

      if (isFinal)
        PollingSession.UpdateScores(this);

      return GenerateResults_FromCounts(counts);
    }

    private TWResults GenerateResults_SingleResponse(bool isFinal)
    {
      int[] counts = new int[data.answers.answer.Count];

      responseLock.WaitOne();
      try
      {
        bool hasCorrect = HasCorrect;
        foreach (string userid in responses.Keys)
        {
          // Entries without a response are skipped, and only the first value is read because this
          // path allows one answer.
          Response original = responses[userid];
          if (original != null && original.hasResponse)
          {
            
            //Increment all of the responses for this student
            string responseValue = original.response[0];

            // Same digit mapping as the multiple-response path: "0" selects slot 9, the tenth
            // answer.
            int index = Convert.ToInt32(responseValue) == 0 ? 9 : (Convert.ToInt32(responseValue) - 1);

            // Advanced scoring gives the chosen answer's own points; otherwise a Correct answer
            // earns Points and any other answer earns IncorrectPoints.
            if (isFinal & hasCorrect)
            {
              responses[userid].isCorrect = (answers[index].valuetype == TWQuestionModel.TTValueType.Correct);
              if (UseAdvancedScoring)
                  responses[userid].score = answers[index].points;
              else
                  responses[userid].score = responses[userid].isCorrect == true ? Points : IncorrectPoints;
            }

            if (index < counts.Length)
              counts[index]++;
          }
        }
      }
      finally
      {
        responseLock.Release();  // release lock
      }

      // Session scores are updated only on the final pass, after the lock has been released.
      if (isFinal)
        PollingSession.UpdateScores(this);

      return GenerateResults_FromCounts(counts);
    }

    /// <summary>
    /// Every value must be an integer from 0 to the answer count, and 0 is accepted only when there
    /// are exactly ten answers, since it selects the tenth. With four answers, "4" passes while "5"
    /// and "0" fail; an empty array passes.
    /// </summary>
    protected override bool IsValid(string[] response)
    {
      int value;
      bool ret = true;
      foreach (string r in response)
      {
        ret = int.TryParse(r, out value);

        if (!ret)
        {
          break;
        }

        if (ret)
        {
          if (value > data.answers.answer.Count)
          {
            ret = false;
            break;
          }
          else if ((data.answers.answer.Count != 10) && value == 0)
          {
            ret = false;
            break;
          }
          else if (value < 0)
          {
            ret = false;
            break;
          }
        }
      }

      return ret;
    }

    public override TWQuestionModel baseModel { get { return data; } }
    /// <summary>
    /// The TWQuestionType
    /// </summary>
    public override TWQuestionType QuestionType
    {
      get
      {
        return TWQuestionType.MultipleChoice;
      }
    }

    public override string QuestionTypeLabel
    {
      get
      {
            // Any limit above one means the question allows several picks.
            if (ResponseLimit > 1)
            {
                return "Multiple Select";
            }
            else
            {
                return "Multiple Choice";
            }
      }
    }

    /// <summary>
    /// The TWQuestionType converrted to 
    /// </summary>
    public override string AnalyticType
    {
      get { return "MultipleChoiceSlide"; }
    }

    public List<TWMultipleChoiceQuestionModel.TPAnswer> answers
    {
      get
      {
        return data.answers.answer;
      }
    }

    /// <summary>
    /// Linear search by guid; returns null when no answer matches.
    /// </summary>
    public TWMultipleChoiceQuestionModel.TPAnswer FindAnswer(string guid)
    {
      foreach (TWMultipleChoiceQuestionModel.TPAnswer answer in data.answers.answer)
      {
        if (guid == answer.guid)
          return answer;
      }

      return null;
    }

    public override string shortResponseString(Response response)
    {
      List<string> responseBullets = new List<string>();
      // Maps each stored digit to its bullet; for example, "1" and "3" under upper-case letters
      // give "A, C".
      System.Array.ForEach(response.response, delegate(string index)
      {
        int bulletIndex = Convert.ToInt32(index) == 0 ? 9 : (Convert.ToInt32(index) - 1);
        responseBullets.Add(BULLETS[bulletIndex + 1]);
      });
      return string.Join(", ", responseBullets);
    }

    public int ResponseLimit
    {
      get
      {
        // Any model limit above one is replaced by the answer count, so a limit of 3 with five
        // answers yields 5.
        if (data.responselimit <= 1)
        {
          // this could be 0 if no response limit
          //  or 1 if only 1 answer is allowed
          return 1;
        }
       
          // can never allow more responses than number of answers
          return data.answers.answer.Count;
      }
    }


    /// <summary>
    /// Note:  This only works for question with a single response limit.
    /// </summary>
    public bool IsTrueFalse
    {
      get
      {
        bool a;
        bool b;

        // Only a single-response question with exactly two answers whose texts parse as true and
        // then false qualifies: "True","False" counts, while "False","True" does not.
        return (ResponseLimit == 1 && answers.Count == 2 && Boolean.TryParse(answers[0].answertext, out a) && Boolean.TryParse(answers[1].answertext, out b) && (a && !b));
      }
    }

        public override BaseQuestion ResponseWareQuestion
        {
            get
            {
                 MultipleChoiceQuestion question = new MultipleChoiceQuestion();
                question.contentQuestionId = baseModel.guid;
                question.text = Text;
                question.firstResponseOnly = FirstResponseOnly;
                question.anonymous = Anonymous;
                // Questions that cannot score export zero points and are flagged as unscored.
                question.points = (CanScore) ? Points : 0;
                    question.incorrectPoints = CanScore ? IncorrectPoints : 0; 
                    question.scoredQuestion = CanScore;
                    question.responseLimit = ResponseLimit;
                    question.advancedScoring = UseAdvancedScoring;

                // Starts at 1 because the bullet arrays keep index 0 empty.
                int letterIndex = 1;
                question.answers = new List<MultipleChoiceAnswer>();
                foreach(ValvoTia.ZenriVex.Models.TWMultipleChoiceQuestionModel.TPAnswer a in answers)
                {
                    MultipleChoiceAnswer mcAnswer = new MultipleChoiceAnswer();
                    mcAnswer.text = a.answertext;
                    // html carries an HTML-encoded copy of the answer text, while text keeps it
                    // raw.
                    mcAnswer.html = WebUtility.HtmlEncode(a.answertext);
                    // Advanced scoring exports each answer's own points and correctness; flat
                    // scoring gives Correct answers Points and all other answers IncorrectPoints.
                    if (UseAdvancedScoring)
                    {
                        mcAnswer.points = a.points;
                        mcAnswer.correctAnswer = a.valuetype == TWQuestionModel.TTValueType.Correct;
                    }
                    else
                    {
                        if (a.valuetype == TWQuestionModel.TTValueType.Correct)
                        {
                            mcAnswer.points = Points;
                            mcAnswer.correctAnswer = true;
                        }
                        else
                        {
                            mcAnswer.points = IncorrectPoints;
                        }
                    }
                    // letterIndex % 10 reproduces the client digit codes: answers one to nine send
                    // "1" to "9" and the tenth sends "0", matching the mapping used when tallying.
                    mcAnswer.transmitValue = (letterIndex % 10).ToString();
                    mcAnswer.displayValue = BULLETS[letterIndex];
                    letterIndex++;
                    question.answers.Add(mcAnswer);
                }

                question.html = GenerateQuestionHTML(false);
                BuildDedicatedMediaField(question);

                // The label kind is taken from the first answer's bullet, so at least one answer
                // is expected here.
                switch (question.answers[0].displayValue)
                {
                    case "a":
                        question.answerLabel = "LETTERS";
                        break;
                    case "I":
                    case "1":
                        question.answerLabel = "NUMBERS";
                        break;
                    case "0":
                        question.answerLabel = "ZERO_BASED_NUMBERS";
                        break;
                    default:
                        question.answerLabel = "CAPITAL_LETTERS";
                        break;
                }

                // True/false takes precedence over the response-limit checks, so a two-answer
                // True/False question is exported as TRUE_FALSE.
                if (IsTrueFalse)
                {
                    question.type = DojoPolling.Enums.PollingQuestionType.TRUE_FALSE;
                }
                else if (question.responseLimit > 1)
                {
                    question.type = DojoPolling.Enums.PollingQuestionType.MULTIPLE_CHOICE_MULTIPLE_RESPONSE;
                }
                else
                {
                    question.type = DojoPolling.Enums.PollingQuestionType.MULTIPLE_CHOICE_SINGLE_RESPONSE;
                }

                return question;
            }
        }

        #endregion        
    }
}
