/*
 * Adds nothing to BaseClassModel; RosterServer.CreateClass serializes it as the POST body.
 */
using PelriZa.Servers;

namespace PelriZa.Models
{
    public class CreateClassRequest : BaseClassModel
    {
    }
}
