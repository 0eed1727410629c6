/*
 * Keeps separate settings models for the resource board and the entity board.
 */
namespace BrideLin.DTO
{
    public class BigBoardSettings
    {
        public BigBoardSettingsModel ResourceSettings { get; set; }

        public BigBoardSettingsModel EntitySettings { get; set; }
    }
}
