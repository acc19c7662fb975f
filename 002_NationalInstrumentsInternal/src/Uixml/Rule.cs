using System;
using System.Collections.Generic;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// A condition on the property bag, and the overrides it puts on elements while it holds.
    /// Elements are named by their long id: "p:", "m:" or "c:" for a property, message or
    /// command, then item id, group id, [table id,] and element id, joined by dots.
    /// </summary>
    public class Rule
    {
        private readonly Predicate<PropertyBag> _condition;
        private readonly List<Tuple<string, ChangeType, object>> _overrides = new List<Tuple<string, ChangeType, object>>();

        /// <summary>Creates a rule that applies while the condition holds.</summary>
        public Rule(Predicate<PropertyBag> condition)
        {
            _condition = condition;
        }

        /// <summary>Adds an override of one aspect of an element; returns this rule.</summary>
        public Rule Set(string longId, ChangeType change, object value)
        {
            _overrides.Add(Tuple.Create(longId, change, value));
            return this;
        }

        /// <summary>
        /// When the condition holds for the bag, puts this rule's overrides into the cache,
        /// making the change info of each element that has none yet.
        /// </summary>
        public void Evaluate(PropertyBag bag, Dictionary<string, ChangeInfo> cache)
        {
            if (!_condition(bag))
            {
                return;
            }

            foreach (var change in _overrides)
            {
                ChangeInfo info;
                if (!cache.TryGetValue(change.Item1, out info))
                {
                    info = change.Item1.StartsWith("p:") ? new PropertyChangeInfo()
                        : change.Item1.StartsWith("m:") ? new MessageChangeInfo()
                        : new CommandChangeInfo();
                    cache[change.Item1] = info;
                }
                info.Overrides[change.Item2] = change.Item3;
            }
        }
    }
}
