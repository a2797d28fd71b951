using Xamarin.Forms;

namespace TRM.Models
{
    /// <summary>
    /// Represents a class that represents an onboarding visual element
    /// </summary>
    public class Onboarding
    {
        /// <summary>
        /// The title of the onboarding visual element
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The description or content of the onboarding visual element
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The image that will be displayed in the background of the onboarding visual element
        /// </summary>
        public ImageSource OnboardingBackgroundImage { get; set; }

        /// <summary>
        /// The image that will be displayed in the container of the onboarding visual element
        /// </summary>
        public ImageSource ContainerImage { get; set; }
    }
}
