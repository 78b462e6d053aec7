/*
 * Declares an empty message type with no members or behavior.
 */
namespace Eco.Model.Messages
{
    public class UpdateStudy
    {
    }
}
