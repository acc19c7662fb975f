// The host's part, run under mono: a stand-in property bag for a device, its image id, and a
// rule that hides a property while the device is a chassis.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.Media;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.Uixml;
using NationalInstruments.Internal.Uixml.ObjectModel;

internal static class Program
{
    /// <summary>
    /// Main fills a bag for a device, prints its image id, and wraps the slot definition in a group
    /// with a single subgroup. It then sets ItemIsChassis to true and then to false; after each
    /// refresh it prints the image id again and whether that subgroup has content.
    /// </summary>
    private static void Main()
    {
        var bag = new PropertyBag();
        bag[AttributeTag.ConnectsToBusType] = (uint)AttrBusType.PxiDac;
        bag[AttributeTag.ModelName] = "PXIe-4499";
        bag[AttributeTag.SlotNumber] = 3;
        Console.WriteLine("Image id: " + MediaManager.GetDeviceImageId(bag));

        var manager = new SysApiPropertyGroupManager(bag);
        var slot = new PropertyDefinition { ItemID = "dev", ID = "slot", Caption = "Slot", SysAttr = AttributeTag.SlotNumber };
        // The nested array gives one subgroup holding one property, which is why Subgroups[0] and
        // Single() below find it.
        var group = new GroupViewModel("general", bag, manager, new[] { new[] { slot } });
        var property = (PropertyViewModel)group.Subgroups[0].Properties.Single();
        // The rule reads ItemIsChassis with false as the default; its target joins the
        // definition's ItemID, the group name and the property ID.
        var engine = new RulesEngine(new List<Rule>
        {
            new Rule(b => (bool)b.GetPropertyOrDefault(AttributeTag.ItemIsChassis, false))
                .Set("p:dev.general.slot", ChangeType.Visible, false)
        });

        foreach (bool isChassis in new[] { true, false })
        {
            // The flag is written before RefreshRules so the rule's condition sees the new value;
            // the image id is read again from the same bag.
            bag[AttributeTag.ItemIsChassis] = isChassis;
            engine.RefreshRules(new List<GroupViewModel> { group }, null, bag);
            Console.WriteLine("ItemIsChassis={0}: image id {1}, '{2}' shown: {3}",
                isChassis, MediaManager.GetDeviceImageId(bag), property.Caption, group.Subgroups[0].HasContent);
        }
    }
}
