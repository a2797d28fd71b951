/*
 * Subclasses CarouselView with an empty constructor and adds no behaviour.
 */
using Xamarin.Forms;

namespace TRM.CustomRenderer
{
    public class CustomCarousel: CarouselView
    {
        public CustomCarousel()
        {

        }
    }
}
