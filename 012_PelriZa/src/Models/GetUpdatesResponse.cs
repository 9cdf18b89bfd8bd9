/*
 * Update feed model: a list of products, each with its newest and minimum versions plus guide and
 * update details. UpdateVersion compares its major.minor.patch against a running System.Version.
 * The Build part of that version is used as the patch, and its Revision is ignored.
 */
using System;
using System.Collections.Generic;

namespace PelriZa.Models
{
    class GetUpdatesResponse
    {
        public List<ProductUpdate> products;
    }

    public class ProductUpdate
    {
        public string product;
        public string name;
        public UpdateVersion version;
        public UpdateVersion minimumRequiredVersion;
        public string userGuideUrl;
        public string updateFileUrl;
        public string updateCommand;
    }

    public class UpdateVersion
    {
        public int major;
        public int minor;
        public int patch;
        public UpdateVersion() { }

        public UpdateVersion(int major, int minor, int patch)
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
        }

        public bool ShouldUpdate(Version currentVersion)
        {
            Version update = new Version(major, minor, patch);
            Version current = new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build);

            return update > current;
        }
        /// <summary>
        /// Runs the same comparison as ShouldUpdate, so for one instance the two always agree.
        /// </summary>
        public bool MustUpdate(Version currentVersion)
        {
            Version mustUpdate = new Version(major, minor, patch);
            Version current = new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build);

            return mustUpdate > current;
        }

        /// <summary>
        /// Equal only to another object of exactly this runtime type with the same three numbers.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                UpdateVersion u = (UpdateVersion)obj;
                return (this.major == u.major && this.minor == u.minor && this.patch == u.patch);
            }
        }

        public override string ToString()
        {
            return $"{major}.{minor}.{patch}";
        }
    }
}
