/*
 * Read-only pair of a float value and its currency string, fixed at construction.
 */
namespace Calrora
{
    public class AdEcpm
    {
        public float Value { get; }
        public string Currency { get; }
        
        public AdEcpm(float cpmValue, string cpmCurrency)
        {
            Value = cpmValue;
            Currency = cpmCurrency;
        }
    }
}
