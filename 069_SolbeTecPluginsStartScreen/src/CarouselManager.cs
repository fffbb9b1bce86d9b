/*
 * Fetches the start-screen banner slides from the marketplace API and hands them to the caller
 * through a success or a failure callback. GetCarousel builds a request URL from the user's
 * session token and the component "top_banner". When the user is offline it reports
 * NoInternetConnection at once; otherwise it starts an asynchronous WebClient download. The
 * completion handler maps download errors, cancellation and parse failures to eFailureReason
 * values, and otherwise turns each CarouselResponse into a CarouselSlide.
 */
using System;
using System.Collections.Generic;
using System.Net;

using SolbeTec.Core.Utils;
using SolbeTec.GUI;

using Newtonsoft.Json;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// Deals with loading the carousel items for the start screen
    /// </summary>
    static class CarouselManager
    {
        /// <summary>
        /// The ${marketplaceAPIURI} placeholder is replaced by MacroExpansion.Expand each time
        /// GetCarousel runs.
        /// </summary>
        private const string apiURL = "${marketplaceAPIURI}/api/2/startscreen";

        /// <summary>
        /// Used to describe failure reasons
        /// </summary>
        public enum eFailureReason
        {
            ServerError,
            /// <summary>
            /// User has no internet connection.
            /// </summary>
            NoInternetConnection,
            /// <summary>
            /// Timeout before receiving a response from the server.
            /// </summary>
            ServerNotResponding,
            /// <summary>
            /// Timeout before completing the operation (upload or download)
            /// </summary>
            Timeout,
            SerializationError,
        };
        
        /// <summary>
        /// Callback for success of the carousel downloading
        /// </summary>
        public delegate void GetCarouselCallback(Carousel _carousel);
        
        /// <summary>
        /// Callback when the carousel download has failed
        /// </summary>
        public delegate void FailureCallback(eFailureReason _reason, string _message);
        
        /// <summary>
        /// Returns before the download finishes, so results reach the caller only through
        /// _onComplete or _onFailure.
        /// </summary>
        public static void GetCarousel(GetCarouselCallback _onComplete, FailureCallback _onFailure)
        {
            string carouselURI = MacroExpansion.Expand(IDE.CurrentUser.CarouselURI);
            
            carouselURI = string.Format("{0}?session={1}&component={2}", MacroExpansion.Expand(apiURL), IDE.CurrentUser.SessionToken, "top_banner");

            // The offline check calls _onFailure synchronously, before any request is made.
            if (IDE.CurrentUser.Offline)
            {
                _onFailure(eFailureReason.NoInternetConnection, "User is offline");
                return;
            }

            try
            {
                using (var client = new WebClient())
                {
                    // The handler's body is queued on WindowManager.OnPostInput with DoOnce, so
                    // the callbacks run once, when that event next fires, and not inside the
                    // WebClient event itself.
                    client.DownloadStringCompleted += new DownloadStringCompletedEventHandler((_sender, _args) => WindowManager.OnPostInput.DoOnce(() => {
                        if (_args.Error != null)
                        {
                            _onFailure(eFailureReason.ServerNotResponding, _args.Error.ToString()); 
                            return;
                        }
                        if (_args.Cancelled)
                        {
                            _onFailure(eFailureReason.Timeout, "Request was cancelled");
                            return;
                        }
                        
                        try
                        {
                            // Expects a JSON array. Text that does not parse throws, and so does a
                            // null result in the foreach below; both are reported as
                            // SerializationError. An empty array still produces a Carousel with
                            // zero slides.
                            var response = JsonConvert.DeserializeObject<CarouselResponse[]>(_args.Result);
                            var carousel = new Carousel();
                            carousel.Slides = new List<CarouselSlide>();

                            foreach(var slide in response)
                            {
                                // The CarouselSlide constructor sets ImageUrl, which also works
                                // out the slide's local cache file name.
                                var newSlide = new CarouselSlide(slide.image_url, slide.link, slide.subscription_type, slide.title);
                                carousel.Slides.Add(newSlide);
                            }

                            _onComplete(carousel);
                        }
                        catch (Exception ex)
                        {
                            _onFailure(eFailureReason.SerializationError, ex.ToString());
                        }
                    }));

                    client.DownloadStringAsync(new Uri(carouselURI));
                }
            }
            catch (Exception ex)
            {
                // Catches synchronous failures, such as new Uri rejecting the built string. These
                // are reported with the same SerializationError reason as parse failures.
                _onFailure(eFailureReason.SerializationError, ex.ToString());
            }
        }
    }
}
