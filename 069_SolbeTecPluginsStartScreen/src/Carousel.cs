using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// A helper class that holds the slides
    /// </summary>
    public class Carousel
    {
        /// <summary>
        /// The banner slides loaded from the server
        /// </summary>
        public List<CarouselSlide> Slides 
        { 
            // Stays null until it is assigned; CarouselManager always sets it before the callback
            // runs.
            get; 
            set; 
        }
    }
}
