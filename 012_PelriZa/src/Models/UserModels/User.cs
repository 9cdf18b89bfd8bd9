/*
 * Full profile of the account the users endpoint returns. UserServer.GetAuthenticateUser fills it
 * and keeps it in UserServer.User. It extends BaseUser with contact data, role enums, an
 * organization and subscription features.
 */
using System;
using PelriZa.Enums;

namespace PelriZa.Models.UserModels
{
    public class User : BaseUser
    {
        public string customId;
        public string address;
        public string city;
        public string state;
        public string country;
        public string zip;
        public string phone;
        public string department;
        public string title;
        public string organizationName;
        public MarketType marketType;
        public string[] devices;
        public string responseWareId;
        public UserRoleType role;
        /// <summary>
        /// Non-nullable, so it reads DateTime.MinValue when the key is absent.
        /// </summary>
        public DateTime dateCreated;
        public string newsuiteUserId;
        public AdministrativeRoleType administrativeRole;
        public LicenseRoleType licenseRole;
        public string knowblyId;
        public string accountOrigin;
        public string[] availableApplications;
        public UserOrganization organization;
        public SubscriptionFeatures subscriptionFeatures;
        public bool showDojo;
        public bool showPointSolutions;
        public string defaultcourseid;
    }
}
