/*
 * Plan details for an organization's subscription. The four dates are non-nullable, so any missing
 * one reads as DateTime.MinValue.
 */
using System;
using PelriZa.Enums;

namespace PelriZa.Models.UserModels
{
    public class UserSubscription
    {
        public string planCode;
        public bool includeKnowbly;
        public bool includeVirtualClassroom;
        public UserSubscriptionStatusType status;
        public bool valid;
        public bool trial;
        public DateTime trialEndDate;
        public DateTime currentPeriodEndDate;
        public DateTime cancellationDate;
        public DateTime expirationDate;
    }
}
