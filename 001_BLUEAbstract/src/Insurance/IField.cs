/*
 * Describes one insurance form field by its type, whether it may hold lower-case text, and an
 * identifier made of a letter and a number. The letter and number are stored separately and
 * exposed together through FieldIdentifier.
 */
using Newtonsoft.Json;

namespace BLUE.Abstract.Insurance
{
    public class IField
    {
        //_if1
        private InsuranceFieldType _fieldType;
        [JsonProperty("_if1")]
        public InsuranceFieldType FieldType { get => _fieldType; set => _fieldType = value; }

        //_if2
        private bool _canContainLower;
        [JsonProperty("_if2")]
        public bool CanContainLower { get => _canContainLower; set => _canContainLower = value; }

        //_if3
        private char _fieldIdentifierLetter;
        [JsonProperty("_if3")]
        public char FieldIdentifierLetter { get => _fieldIdentifierLetter; set => _fieldIdentifierLetter = value; }

        //_if4
        private int _fieldIdentifierNumber;
        [JsonProperty("_if4")]
        public int FieldIdentifierNumber { get => _fieldIdentifierNumber; set => _fieldIdentifierNumber = value; }

        //_if5
        [JsonProperty("_if5")]
        public string FieldIdentifier
        {
            get
            {
                return _fieldIdentifierLetter.ToString() + _fieldIdentifierNumber.ToString();
            }
            // Setting "B12" stores 'B' and 12, which the getter joins back into "B12". A value
            // whose first character is not a letter changes nothing, and "B" alone keeps the old
            // number. "Bx" sets the number to 0 because TryParse fails, and a null value throws.
            set
            {
                if (value.Length > 0 && char.IsLetter(value[0]))
                {
                    FieldIdentifierLetter = value[0];
                    if (value.Length > 1)
                    {
                        int outObj = 0;
                        int.TryParse(value.Substring(1, value.Length - 1), out outObj);
                        FieldIdentifierNumber = outObj;
                    }
                }
            }
        }
    }
}
