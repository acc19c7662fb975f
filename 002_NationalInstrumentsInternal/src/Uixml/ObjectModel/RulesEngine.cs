/*
 * Evaluates a list of Rule objects against a PropertyBag and applies the results to the view
 * models of properties, messages and commands. Each element is keyed by a string id built from a
 * kind prefix (p:, m:, c:), the item id, the group id, an optional table id and the element id.
 * _cachedElements maps these ids to ChangeInfo objects whose overrides the rules fill.
 * RefreshRules first gets the set of changed ids from EvaluateRulesForBag, then walks the groups
 * and the top-level commands, rebuilds each element's id the same way and applies the cached
 * ChangeInfo only to ids in that set.
 */
using System.Collections.Generic;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// This class is used to parse rules out of a UIXML file and create change and persist events based upon them.
    /// </summary>
    public class RulesEngine
    {
        /// <summary>
        /// Passed to every Rule.Evaluate call and kept across refreshes; its overrides are cleared
        /// at the start of each evaluation, so an entry can outlive the rule result that set it.
        /// </summary>
        private Dictionary<string, ChangeInfo> _cachedElements;

        /// <summary>
        /// Initializes an empty instance of the <see cref="RulesEngine"/> class.
        /// </summary>
        public RulesEngine()
        {
            Rules = new List<Rule>();
            _cachedElements = new Dictionary<string, ChangeInfo>();
        }

        /// <summary>
        /// Initializes an instance of the <see cref="RulesEngine"/> class.
        /// </summary>
        public RulesEngine(List<Rule> rules)
        {
            // The list is stored as given, not copied, and may be null; EvaluateRulesForBag then
            // skips rule evaluation.
            Rules = rules;
            _cachedElements = new Dictionary<string, ChangeInfo>();
        }

        /// <summary>
        /// Gets the rules that this engine is using.
        /// </summary>
        public List<Rule> Rules
        {
            get;
            private set;
        }

        /// <summary>
        /// Refresh the rules that have changed with respect to new property bag values.
        /// </summary>
        /// <param name="groups">The collection of property groups whose rules need to be refreshed.</param>
        /// <param name="bag">The property bag that is being used to evaluate the rules.</param>
        public void RefreshRules(List<GroupViewModel> groups, List<CommandModel> topLevelCommands, PropertyBag bag)
        {
            // This must run before the loops, because it clears and refills the overrides that the
            // Set*Values methods read from _cachedElements.
            HashSet<string> triggeredRules = EvaluateRulesForBag(bag);

            // These two loops update all of the properties and groups for this rules engine.
            // Only the properties that have been changed by this rules engine are affected.
            if (groups != null)
            {
                foreach (var groupViewModel in groups)
                {
                    foreach (var subgroupViewModel in groupViewModel.Subgroups)
                    {
                        foreach (var propertyViewModel in subgroupViewModel.Properties)
                        {
                            PropertyDefinition propertyDefinition = propertyViewModel.PropertyDefinition;

                            PropertyArrayViewModel arrayViewModel = propertyViewModel as PropertyArrayViewModel;

                            // The id must match the keys the rules write: ItemID "dev", GroupID
                            // "g1" and ID "x" give "p:dev.g1.x", and inside table "t" they give
                            // "p:dev.g1.t.x".
                            string longId = "p:" + propertyDefinition.ItemID + "." + groupViewModel.GroupID + ".";
                            if (arrayViewModel != null)
                            {
                                longId = longId + arrayViewModel.TableID + ".";
                            }
                            longId += propertyDefinition.ID;

                            if (triggeredRules.Contains(longId))
                            {
                                SetPropertyValues(longId, propertyViewModel);
                            }
                        }
                    }
                    foreach (var message in groupViewModel.Messages)
                    {
                        MessageDefinition messageDefinition = message.MessageDefinition;
                        string longId = "m:" + messageDefinition.ItemID + "." + groupViewModel.GroupID + "." + messageDefinition.ID;
                        if (triggeredRules.Contains(longId))
                        {
                            SetMessageValues(longId, message);
                        }
                    }

                    foreach (var command in groupViewModel.Commands)
                    {
                        CommandDefinition commandDefinition = command.CommandDefinition;
                        string longId = "c:" + commandDefinition.ItemID + "." + groupViewModel.GroupID + "." + commandDefinition.ID;
                        if (triggeredRules.Contains(longId))
                        {
                            SetCommandValues(longId, command);
                        }
                    }
                }
            }

            if (topLevelCommands != null)
            {
                foreach (var command in topLevelCommands)
                {
                    CommandDefinition commandDefinition = command.CommandDefinition;
                    // Top-level commands have no group, so their id is only "c:ItemID.ID".
                    string longId = "c:" + commandDefinition.ItemID + "." + commandDefinition.ID;
                    if (triggeredRules.Contains(longId))
                    {
                        SetCommandValues(longId, command);
                    }

                }
            }
        }

        private HashSet<string> EvaluateRulesForBag(PropertyBag bag)
        {
            HashSet<string> changedCachedElements = new HashSet<string>();

            // An id that still holds overrides from the last refresh is marked changed and then
            // cleared, so an element whose rule no longer applies is still revisited and given its
            // new values.
            foreach (var changeInfoKVP in _cachedElements)
            {
                if (changeInfoKVP.Value.Overrides.Count > 0)
                {
                    changedCachedElements.Add(changeInfoKVP.Key);
                    changeInfoKVP.Value.Overrides.Clear();
                }
            }

            if (Rules != null)
            {
                foreach (var rule in Rules)
                {
                    // Each rule sees the same dictionary, one after another, in list order.
                    rule.Evaluate(bag, _cachedElements);
                }
            }

            // Ids that gained overrides in this round are added too, so the result is the union of
            // the previous and current overridden ids; an id overridden only last time is returned
            // with an empty override set.
            foreach (var changeInfoKVP in _cachedElements)
            {
                if (changeInfoKVP.Value.Overrides.Count > 0)
                {
                    changedCachedElements.Add(changeInfoKVP.Key);
                }
            }

            return changedCachedElements;
        }

        private void SetPropertyValues(string longID, PropertyViewModelBase property)
        {
            ChangeInfo info;
            // With no cache entry, no rule has touched this id; a ChangeInfo of another kind for a
            // property id is ignored.
            if (_cachedElements.TryGetValue(longID, out info))
            {
                PropertyChangeInfo propertyChange = info as PropertyChangeInfo;
                if (propertyChange == null)
                {
                    return;
                }
                foreach (var model in this.ModelsFromViewModel(property))
                {
                    // This runs once per model and before the values are read, so an array view
                    // model calls it once for each of its models.
                    propertyChange.SaveDefaultsIfNeeded(property.PropertyDefinition);

                    // The caption is set inside the loop, so a view model with no models keeps its
                    // caption unchanged.
                    property.Caption = propertyChange.Caption;
                    model.IsWritable = propertyChange.IsWritable;
                    string placeholderText;
                    // GetVisibility also returns the placeholder text, which only single-value
                    // models can show; other models get only ShouldDisplay.
                    PropertyVisibility visibility = propertyChange.GetVisibility(property, out placeholderText);
                    model.ShouldDisplay = visibility != PropertyVisibility.Hidden;
                    SingleValuePropertyModel singleModel = model as SingleValuePropertyModel;
                    if (singleModel != null)
                    {
                        singleModel.PlaceHolderText = placeholderText;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the single model of a PropertyViewModel or every model of a
        /// PropertyArrayViewModel; any other view model yields nothing.
        /// </summary>
        private IEnumerable<SimplePropertyModel> ModelsFromViewModel(PropertyViewModelBase model)
        {
            PropertyViewModel propertyViewModel = model as PropertyViewModel;
            PropertyArrayViewModel arrayViewModel = model as PropertyArrayViewModel;
            if (propertyViewModel != null)
            {
                yield return propertyViewModel.Model;
            }
            else if (arrayViewModel != null)
            {
                foreach (SimplePropertyModel arrayModel in arrayViewModel.Models)
                {
                    yield return arrayModel;
                }
            }
        }

        private void SetMessageValues(string longID, MessageModel message)
        {
            ChangeInfo info;
            if (_cachedElements.TryGetValue(longID, out info))
            {
                MessageChangeInfo messageChange = info as MessageChangeInfo;
                // A non-message ChangeInfo under a message id is ignored.
                if (messageChange == null)
                {
                    return;
                }
                messageChange.SaveDefaultsIfNeeded(message.MessageDefinition);
                message.IsVisible = messageChange.IsVisible;
                message.Severity = messageChange.Severity;
                message.Message = messageChange.Message;
            }
        }

        private void SetCommandValues(string longID, CommandModel command)
        {
            ChangeInfo info;
            if (_cachedElements.TryGetValue(longID, out info))
            {
                CommandChangeInfo commandChange = info as CommandChangeInfo;
                if (commandChange == null)
                {
                    return;
                }
                // Only IsVisible and IsEnabled are taken from the change info for commands.
                commandChange.SaveDefaultsIfNeeded(command.CommandDefinition);
                command.IsVisible = commandChange.IsVisible;
                command.IsEnabled = commandChange.IsEnabled;
            }
        }
    }
}
