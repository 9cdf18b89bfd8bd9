/*
 * Request body that carries only a name field.
 */
namespace PelriZa.Models
{
    class GenericRequestWithName
    {
        public string name;
    }
}
