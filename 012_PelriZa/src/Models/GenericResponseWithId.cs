/*
 * Reads just the id from a create response; RosterServer uses it for new courses and classes.
 */
namespace PelriZa.Models
{
    class GenericResponseWithId
    {
        public string id;
    }
}
