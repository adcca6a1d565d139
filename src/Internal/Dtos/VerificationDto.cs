/*
 * Holds an ad's verification type string and its nodes. The Type property maps the string to
 * VerificationType on every read.
 */
using System;


namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class VerificationDto
    {
        public string type;
        public VerificationNode[] nodes;

        VerificationType? _parsedType = null;

        public VerificationType Type
        {
            get
            {
                // Only the exact strings "AUDIO" and "HTML_DISPLAY" match, and null or any other
                // string reads as AUDIO.
                switch (type)
                {
                    case "AUDIO":
                        return VerificationType.AUDIO;
                    case "HTML_DISPLAY":
                        return VerificationType.HTML_DISPLAY;
                }

                return VerificationType.AUDIO;
            }
        }
    }
}
