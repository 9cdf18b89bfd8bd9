/*
 * One page of classes from the class list endpoint, built on PagingModel. Load parses another page
 * from its JSON text, appends that page's classes to this list and takes its maxResults. The
 * classes list must already be non-null, and so must the parsed page's list, or Load throws.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using static PelriZa.JalraTix;

namespace PelriZa.Models
{
    public class GetClassListResponse : PagingModel
    {
        public List<ClassInfoModel> classes;


        public override int CurrentCount => classes.Count;

        public override void Load(string additionalData)
        {
            GetClassListResponse response = null;
            {
                response = JsonConvert.DeserializeObject<GetClassListResponse>(additionalData);

                foreach (var courseInfo in response.classes)
                {
                    classes.Add(courseInfo);
                }
                this.paginginfo.maxResults = response.paginginfo.maxResults;
            }
        }

    }
}
