/*
 * Course list page built on PagingModel, plus the per-course model. Load parses another page's
 * JSON, appends its courses to this list and copies that page's maxResults, so both course lists
 * must already exist. CourseInfoModel puts favorites before the rest, and
 * RosterServer.DownloadCourses relies on that order when it sorts its cache.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static PelriZa.JalraTix;

namespace PelriZa.Models
{
    public class GetCourseListResponse : PagingModel
    {
        public List<CourseInfoModel> courses;


        /// <summary>
        /// Number of courses held so far, including every page Load has appended.
        /// </summary>
        public override int CurrentCount => courses.Count;

        public override void Load(string additionalData)
        {
            GetCourseListResponse response = null;
            {
                response = JsonConvert.DeserializeObject<GetCourseListResponse>(additionalData);

                foreach (var courseInfo in response.courses)
                {
                    courses.Add(courseInfo);
                }
                this.paginginfo.maxResults = response.paginginfo.maxResults;
            }
        }

        public class CourseInfoModel : IComparable<CourseInfoModel>
        {
            public string name;
            public string sectionCode;
            public string id;
            public string courseType;
            public string pollingProductType;
            public string lmsId;
            public string lmsType;
            public DateTime lastUpdated;
            public string status;
            public bool isFavorite;
            public string error;
            public string lmsAuthenticationUrl;
            public string syncKey;
            public int participantCount;
            public DateTime instructorJoinDate;
            public string imageUrl;
            public List<InstructorModel> instructors;

            /// <summary>
            /// Favorites sort first. When both have the same favorite flag, names are compared with
            /// String.Compare, which is culture-aware and puts a null name before any text.
            /// Example: favorite "Zoology" comes before non-favorite "Art", and two non-favorites
            /// "Art" and "Bio" give a negative result. A null other throws.
            /// </summary>
            public int CompareTo(CourseInfoModel other)
            {
                if (this.isFavorite == other.isFavorite)
                {
                    return String.Compare(this.name, other.name);
                }
                else
                {
                    if (this.isFavorite) { return -1; } else { return 1; }
                }
            }
        }
    }
}
