using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    /// <summary>
    /// The view model of a property group: its subgroups with their property view models, its
    /// messages and its commands.
    /// </summary>
    public class GroupViewModel : IDisposable
    {
        /// <summary>
        /// Creates the group: one subgroup per list of definitions, each definition becoming a
        /// <see cref="PropertyArrayViewModel"/> when it names a table, else a
        /// <see cref="PropertyViewModel"/>.
        /// </summary>
        public GroupViewModel(
            string groupId,
            PropertyBag bag,
            SysApiPropertyGroupManager manager,
            IEnumerable<IEnumerable<PropertyDefinition>> subgroups,
            IEnumerable<MessageDefinition> messages = null,
            IEnumerable<CommandDefinition> commands = null,
            CustomPropertyModelFactory customModelFactory = null)
        {
            GroupID = groupId;
            Subgroups = new List<SubgroupViewModel>();
            foreach (var definitions in subgroups)
            {
                var subgroup = new SubgroupViewModel();
                foreach (var definition in definitions)
                {
                    subgroup.AddPropertyViewModel(definition.TableID != null
                        ? new PropertyArrayViewModel(bag, definition, manager, customModelFactory)
                        : new PropertyViewModel(bag, definition, manager, customModelFactory));
                }
                Subgroups.Add(subgroup);
            }
            Messages = (messages ?? Enumerable.Empty<MessageDefinition>()).Select(m => new MessageModel(m)).ToList();
            Commands = (commands ?? Enumerable.Empty<CommandDefinition>()).Select(c => new CommandModel(c)).ToList();
        }

        /// <summary>Gets the group's id.</summary>
        public string GroupID { get; private set; }

        /// <summary>Gets the subgroups.</summary>
        public List<SubgroupViewModel> Subgroups { get; private set; }

        /// <summary>Gets the messages.</summary>
        public List<MessageModel> Messages { get; private set; }

        /// <summary>Gets the commands.</summary>
        public List<CommandModel> Commands { get; private set; }

        /// <summary>Disposes the subgroups and their property view models.</summary>
        public void Dispose()
        {
            foreach (var subgroup in Subgroups)
            {
                subgroup.Dispose();
            }
        }
    }
}
