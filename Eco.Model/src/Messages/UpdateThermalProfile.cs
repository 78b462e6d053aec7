/*
 * Message stating whether the thermal profile has a melt stage.
 */
namespace Eco.Model.Messages
{
    public class UpdateThermalProfile
    {
        public bool HasMelt { get; set; }
    }
}
