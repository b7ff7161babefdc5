/*
 * Defines a Json.NET-mapped record for one offer image, holding an id and an image string.
 */
using Newtonsoft.Json;

namespace TodoXaml
{
    public class OfferImage
    {
        public OfferImage()
        {
        }

        [JsonProperty(PropertyName = "id")]
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// The JSON key is capitalized, unlike the property name.
        /// </summary>
        [JsonProperty(PropertyName = "OfferImage")]
        public string offerimage
        {
            get;
            set;
        }
    }
}
