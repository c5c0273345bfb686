using System;

namespace TALVARIO.PEI.Container
{
    /// <summary>
    /// Bestimmt einen Bereich von Parametern. ("integer|string|enum")
    /// Bestimmt Defaultwert als Integer
    /// das Array Parameter hat damit die Form: Typ|Wert bzw. Typ|(Wert-Range-Wert-Range....)
    /// </summary>
    class ParameterSet
    {
        /// <summary>
        /// Each entry has the form type|value, or type|(value-range-value-range...), as described
        /// above.
        /// </summary>
        public string[] Parameter { get; set; }
        
    }
}
