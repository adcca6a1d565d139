/*
 * An eCPM amount, stored as an integer value together with its currency code.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class EcpmDto
    {
        public int value;
        public string currency;
    }
}
