/*
 * Single shared instance holding a width and height; the private constructor blocks any other
 * instance.
 */
namespace xframe.Utils
{
    public class Metrics
    {
        public static readonly Metrics Instance = new Metrics();

        private Metrics()
        {
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
