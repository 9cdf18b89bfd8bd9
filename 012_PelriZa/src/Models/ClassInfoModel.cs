/*
 * Describes one class in a class list page, adding server-set fields such as id, state, schedule
 * dates and owner to the shared settings. Nullable dates stay null when the JSON omits them, while
 * dateCreated and lastUpdated fall back to DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;
using PelriZa.Enums;
using PelriZa.Models.UserModels;
using PelriZa.Servers;

namespace PelriZa.Models
{
    public class ClassInfoModel : BaseClassModel
    {
        public string id;
        public ClassState state;
        public DateTime? scheduledStartTime;
        public DateTime? scheduledEndTime;
        public WebConferenceType webConferenceType;
        public string webConferenceUrl;
        public string coverImageUrl;
        public DateTime dateCreated;
        public DateTime lastUpdated;
        public DateTime? sessionStartDate; // ? denotes nullable type, don't remove!
        public DateTime? sessionEndDate;
        public BaseUser owner;
    }
}
