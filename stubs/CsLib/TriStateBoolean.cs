// Stand-in for TriStateBoolean of CsLib, the outside helper library, which is not to be had here.
namespace CsLib
{
    /// <summary>
    /// A boolean that may also have no value. As a number, true is 1, false is 0 and no value is -1.
    /// </summary>
    public struct TriStateBoolean
    {
        private const int _numericValueOfNoValue = -1;
        private readonly bool? _value;

        private TriStateBoolean(bool? value)
        {
            _value = value;
        }

        public static TriStateBoolean From(bool? value)
        {
            return new TriStateBoolean(value);
        }

        /// <summary>
        /// -1 gives no value, 0 gives false and any other number gives true.
        /// </summary>
        public static TriStateBoolean From(int numericValue)
        {
            if (numericValue == _numericValueOfNoValue)
            {
                return new TriStateBoolean(null);
            }

            return new TriStateBoolean(numericValue != 0);
        }

        public bool HasValue
        {
            get { return _value.HasValue; }
        }

        public bool? NullableValue
        {
            get { return _value; }
        }

        public int NumericValue
        {
            get
            {
                if (!_value.HasValue)
                {
                    return _numericValueOfNoValue;
                }

                return _value.Value ? 1 : 0;
            }
        }
    }
}
