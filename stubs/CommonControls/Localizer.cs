// Stand-in for the host program's Localizer (common controls). No translation tables ship
// with this library, so every lookup gives the text passed in.
namespace Bravevia.Laser.CommonControls
{
    public static class Localizer
    {
        public static string LS(string key, string text)
        {
            return text;
        }
    }
}
