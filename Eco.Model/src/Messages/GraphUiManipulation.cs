/*
 * Wraps a UiManipulationCommands value in a private read-only field set at construction.
 */
namespace Eco.Model.Messages
{
    public class GraphUiManipulation
    {
        private readonly UiManipulationCommands _command;

        public GraphUiManipulation(UiManipulationCommands command)
        {
            _command = command;
        }
    } 
}
