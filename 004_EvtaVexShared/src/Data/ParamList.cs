using System.Collections.Generic;

namespace EvtaVex.Shared.Data
{
    /// <summary>
    /// Ad/Değer çiftleri tutan basit model.
    /// </summary>
    internal sealed class ParamList : List<(string Name, object Value)>
    {
        /// <summary>
        /// Lets callers write Add(name, value) instead of building the tuple themselves.
        /// </summary>
        public void Add(string name, object value) => Add((name, value));
    }
}
