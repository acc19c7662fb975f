/*
 * Tests the view-model layer that builds models from definition objects over a PropertyBag.
 * PropertyViewModel picks its model type from a definition's range or format info, or from a
 * caller's factory. GroupViewModel splits rows of definitions into subgroups, some of them array
 * tables. RulesEngine applies changes to properties, messages and commands while a bag predicate
 * holds, and reverts them when it stops holding. xUnit creates a new class instance for each test,
 * so each test gets a fresh bag and manager.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml;
using NationalInstruments.Internal.Uixml.ObjectModel;
using Xunit;

namespace NationalInstruments.Internal.Tests
{
    public class UixmlTests
    {
        private readonly PropertyBag _bag = new PropertyBag();
        /// <summary>
        /// Built over _bag in the constructor and passed to every view model, so models and flags
        /// share the bag the test writes to.
        /// </summary>
        private readonly SysApiPropertyGroupManager _manager;

        public UixmlTests()
        {
            _manager = new SysApiPropertyGroupManager(_bag);
        }

        /// <summary>
        /// Fixes ItemID as "dev", which is the first segment of the rule paths used below, and uses
        /// the id as the caption, which the rules test checks after reverting.
        /// </summary>
        private static PropertyDefinition Definition(string id, AttributeTag tag, RangeInfo range = null)
        {
            return new PropertyDefinition { ItemID = "dev", ID = id, Caption = id, SysAttr = tag, RangeInfo = range, IsWritable = true };
        }

        [Fact]
        public void PropertyViewModelShowsTheBagValueThroughItsModel()
        {
            _bag[AttributeTag.SlotNumber] = 0;
            var definition = Definition("slot", AttributeTag.SlotNumber);
            // UndefinedIf "0" makes a stored 0 show as PropertyUnknown. Once 3 is written,
            // DisplayValue shows 3, so the model reads through to the bag.
            definition.UndefinedIf = "0";
            definition.Visibility = PropertyVisibility.AlwaysVisible;
            var viewModel = new PropertyViewModel(_bag, definition, _manager);
            var model = (SingleValuePropertyModel)viewModel.Model;

            Assert.Equal(UixmlStringLibrary.PropertyUnknown, model.DisplayValue);
            _bag[AttributeTag.SlotNumber] = 3;
            Assert.Equal(3, model.DisplayValue);
            Assert.True(viewModel.HasContent);

            var bus = Definition("bus", AttributeTag.ConnectsToBusType);
            // The stored value is 2U, not -1, so it is shown as is and keeps its uint type.
            bus.UndefinedIf = "-1";
            _bag[AttributeTag.ConnectsToBusType] = 2U;
            Assert.Equal(2U, ((SingleValuePropertyModel)new PropertyViewModel(_bag, bus, _manager).Model).DisplayValue);
        }

        [Fact]
        public void CreateModelPicksTheModelForTheRange()
        {
            // ModelName holds the int 2, so both the choice model and the range model below are
            // built over the same tag.
            _bag[AttributeTag.ModelName] = 2;
            // The only option is "1", so the stored 2 matches nothing and the choice model shows
            // InvalidSelection.
            var options = new ConstOptionsRangeInfo { Options = new List<object> { new ChoiceOption { Value = "1", Caption = "one" } } };
            // The minimum is fixed at 0, but the maximum is read from the ProvidesNumSlots tag,
            // which is 8 here.
            var limits = new MinMaxRangeInfo { MinValue = 0, MaxTag = AttributeTag.ProvidesNumSlots };
            _bag[AttributeTag.ProvidesNumSlots] = 8;

            var choice = (ChoicePropertyModel)new PropertyViewModel(_bag, Definition("c", AttributeTag.ModelName, options), _manager).Model;
            var range = (ContinuousRangePropertyModel)new PropertyViewModel(_bag, Definition("r", AttributeTag.ModelName, limits), _manager).Model;
            // A definition with only FormatInfo yields a FormattedPropertyModel. "#{0}" applied to
            // 2 gives "#2".
            var formatted = new PropertyViewModel(_bag, new PropertyDefinition { SysAttr = AttributeTag.ModelName, FormatInfo = new FormatInfo { FormatString = "#{0}" } }, _manager).Model;
            var custom = new SingleValuePropertyModel(_bag, AttributeTag.SlotNumber);

            Assert.Equal(UixmlStringLibrary.InvalidSelection, choice.DisplayValue);
            Assert.Equal(0, range.Minimum);
            Assert.Equal(8, range.Maximum);
            Assert.Equal("#2", ((FormattedPropertyModel)formatted).DisplayValue);
            // When a factory delegate is passed, its result is used as the model, even where the
            // range would otherwise give a choice model.
            Assert.Same(custom, new PropertyViewModel(_bag, Definition("x", AttributeTag.ModelName, options), _manager, (d, m) => custom).Model);
        }

        [Fact]
        public void GroupMakesSubgroupsWithTablesAndContent()
        {
            // Only the second element of the service-type array is in the bag.
            _bag[AttributeTag.ServiceType0 + 1] = 5U;
            var column = Definition("col", AttributeTag.ServiceType0);
            column.TableID = "services";
            // TableID plus ArraySize 2 make the column an array table. Its single property is a
            // PropertyArrayViewModel with one model for each of the two indices.
            column.ArraySize = 2;
            var group = new GroupViewModel("g", _bag, _manager, new[]
            {
                new[] { Definition("name", AttributeTag.ModelName) },
                new[] { column }
            });

            // The name subgroup has no content while ModelName is missing. The table counts as
            // having content with only its second element set.
            Assert.False(group.Subgroups[0].HasContent);
            Assert.False(group.Subgroups[0].IsArrayTable);
            Assert.True(group.Subgroups[1].HasContent);
            Assert.True(group.Subgroups[1].IsArrayTable);
            Assert.Equal(2, ((PropertyArrayViewModel)group.Subgroups[1].Properties.Single()).Models.Count());

            bool raised = false;
            // Writing ModelName later raises HasContentChanged on the name subgroup and turns
            // HasContent on.
            group.Subgroups[0].HasContentChanged += (s, e) => raised = true;
            _bag[AttributeTag.ModelName] = "PXI";
            Assert.True(raised);
            Assert.True(group.Subgroups[0].HasContent);
        }

        [Fact]
        public void RulesChangeElementsWhileTheyApplyAndRevertAfter()
        {
            _bag[AttributeTag.ModelName] = "PXI";
            // The group holds one property, one message and one command. topCommand is outside any
            // group and is passed to the engine on its own.
            var group = new GroupViewModel("g", _bag, _manager,
                new[] { new[] { Definition("name", AttributeTag.ModelName) } },
                new[] { new MessageDefinition { ItemID = "dev", ID = "warn", Message = "ok" } },
                new[] { new CommandDefinition { ItemID = "dev", ID = "reset", IsVisible = true, IsEnabled = true } });
            var topCommand = new CommandModel(new CommandDefinition { ItemID = "dev", ID = "top", IsVisible = true });
            // Each path names a kind prefix, the item "dev", the group and the element id.
            // "c:dev.top" has no group segment because that command is not in a group.
            var engine = new RulesEngine(new List<Rule>
            {
                new Rule(bag => bag.ContainsProperty(AttributeTag.ItemIsChassis))
                    .Set("p:dev.g.name", ChangeType.Visible, false)
                    .Set("p:dev.g.name", ChangeType.Caption, "Chassis")
                    .Set("m:dev.g.warn", ChangeType.Visible, true)
                    .Set("m:dev.g.warn", ChangeType.Severity, MessageSeverity.Error)
                    .Set("c:dev.g.reset", ChangeType.IsEnabled, false)
                    .Set("c:dev.top", ChangeType.Visible, false)
            });
            var property = (PropertyViewModel)group.Subgroups[0].Properties.Single();
            var groups = new List<GroupViewModel> { group };
            var commands = new List<CommandModel> { topCommand };

            // The predicate now holds, so RefreshRules applies all six changes.
            _bag[AttributeTag.ItemIsChassis] = true;
            engine.RefreshRules(groups, commands, _bag);
            Assert.False(property.Model.ShouldDisplay);
            Assert.Equal("Chassis", property.Caption);
            Assert.True(group.Messages[0].IsVisible);
            Assert.Equal(MessageSeverity.Error, group.Messages[0].Severity);
            Assert.False(group.Commands[0].IsEnabled);
            Assert.False(topCommand.IsVisible);

            // With the tag removed, the next refresh restores the definitions' values. The caption
            // goes back to the id, and the message is hidden again because its definition never
            // set IsVisible. Severity goes back to Information, and the command is enabled again.
            _bag.RemoveProperty(AttributeTag.ItemIsChassis);
            engine.RefreshRules(groups, commands, _bag);
            Assert.True(property.Model.ShouldDisplay);
            Assert.Equal("name", property.Caption);
            Assert.False(group.Messages[0].IsVisible);
            Assert.Equal(MessageSeverity.Information, group.Messages[0].Severity);
            Assert.True(group.Commands[0].IsEnabled);
            Assert.True(topCommand.IsVisible);
        }
    }
}
