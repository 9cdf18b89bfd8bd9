/*
 * Minimal user identity of id, names and email, also used as a class owner.
 */
using Newtonsoft.Json;
using PelriZa.Enums;
using PelriZa.Servers;

namespace PelriZa.Models.UserModels
{
    public class BaseUser
    {
        public string id;
        public string firstName;
        public string lastName;
        public string email;
    }
}
