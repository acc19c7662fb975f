/*
 * Tests device helpers that read a PropertyBag keyed by attribute tags. They cover how a device
 * image id is chosen from buses, services and model name, and how choice options match values of
 * other types. They also cover how SysApiPropertyGroupManager passes bag changes on to its models
 * and keeps visible and writable flags for each group name. Each test builds its own bag, so no
 * state carries between tests.
 */
using System.Collections.Generic;
using System.ComponentModel;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.Media;
using NationalInstruments.Internal.SystemApi;
using Xunit;

namespace NationalInstruments.Internal.Tests
{
    public class DeviceModelTests
    {
        /// <summary>
        /// Reads the arguments as alternating tag and value pairs and wraps each value in a
        /// SysProperty. An odd count makes the tagsAndValues[i + 1] read throw
        /// IndexOutOfRangeException. For example, Bag(ModelName, "PXI-1") yields a bag with one
        /// entry.
        /// </summary>
        private static PropertyBag Bag(params object[] tagsAndValues)
        {
            var bag = new PropertyBag();
            for (int i = 0; i < tagsAndValues.Length; i += 2)
            {
                bag[(AttributeTag)tagsAndValues[i]] = new SysProperty(tagsAndValues[i + 1]);
            }
            return bag;
        }

        [Fact]
        public void DeviceImageIdComesFromTheBag()
        {
            var bag = Bag(AttributeTag.ConnectsToBusType, (uint)AttrBusType.Usb, AttributeTag.ModelName, "USB myDAQ");
            // With a USB connection and model name "USB myDAQ", the expected id is "myDAQ", so the
            // id comes from the model name and not from the bus type alone.
            Assert.Equal("myDAQ", MediaManager.GetDeviceImageId(bag));
        }

        [Theory]
        [InlineData((uint)AttrBusType.cRIO, (uint)AttrBusType.cDAQ, true, "cRIOController")] // a service beats the buses
        [InlineData((uint)AttrBusType.Network, (uint)AttrBusType.cDAQ, false, "cDAQ9191")] // the provided bus beats the connected one
        [InlineData((uint)AttrBusType.Unknown, (uint)AttrBusType.Unknown, false, "UnknownDevice")]
        public void DeviceImageIdFollowsThePriorityOrder(uint connects, uint provides, bool isSystem, string expected)
        {
            // ProvidesNumSlots is 1 in every case, so the slot count plays no part in telling the
            // cases apart.
            var bag = Bag(AttributeTag.ConnectsToBusType, connects, AttributeTag.ProvidesBusType, provides,
                AttributeTag.ProvidesNumSlots, 1);
            // The system case adds two services, the second at ServiceType0 + 1, with
            // NumberOfServices set to 2. The case expects services to be read at consecutive tags
            // up to that count, and expects them to outrank both bus types.
            if (isSystem)
            {
                bag[AttributeTag.NumberOfServices] = 2;
                bag[AttributeTag.ServiceType0] = (uint)ServiceType.FpgaTarget;
                bag[AttributeTag.ServiceType0 + 1] = (uint)ServiceType.SystemInformation;
            }
            Assert.Equal(expected, MediaManager.GetDeviceImageId(bag));
        }

        [Fact]
        public void ChoiceOptionsMatchAfterConversion()
        {
            // The list puts a null value, a non-numeric string and a value too large for int ahead
            // of the match, so lookups must pass over those without failing.
            var first = new ChoiceOption { Value = "5", Caption = "first" };
            var options = new ChoiceOptionList { new ChoiceOption { Value = null }, new ChoiceOption { Value = "none" }, new ChoiceOption { Value = 5000000000L }, first, new ChoiceOption { Value = 5, Caption = "second" } };

            // Both int 5 and string "5" return first, not the later option whose value is the int
            // 5, so the first option that matches after conversion wins.
            Assert.Same(first, options.FindOptionForValue(5));
            Assert.Same(first, options.FindOptionForValue("5"));
            Assert.True(options.ContainsValue(5L));
            // A null lookup finds nothing, even though the list holds an option whose value is
            // null.
            Assert.Null(options.FindOptionForValue(null));
            Assert.False(options.ContainsValue(6));
        }

        [Fact]
        public void GroupManagerForwardsBagChangesAndSetsGroupFlags()
        {
            var bag = Bag(AttributeTag.ModelName, "PXI-1");
            var manager = new SysApiPropertyGroupManager(bag);
            var model = new SingleValuePropertyModel(bag, AttributeTag.ModelName);
            // The model is registered with the manager before it is grouped under "info". The flag
            // calls below work on that group name.
            manager.AddPropertiesToModel(model);
            manager.AddModelsToGroup("info", model);
            var changes = new List<string>();
            model.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Writing to the bag raises a "Value" change on the model, because the manager
            // forwards bag changes to it.
            bag[AttributeTag.ModelName] = "PXI-2";
            Assert.Contains("Value", changes);
            Assert.Equal("PXI-2", model.Value);

            manager.SetShouldDisplay(false, "info");
            Assert.False(manager.AreAnyVisible("info"));
            manager.SetShouldDisplay(true, "info");
            Assert.True(manager.AreAnyVisible("info"));

            // After Dispose, a bag write raises nothing, so Dispose detaches the manager from the
            // bag's change events.
            manager.Dispose();
            changes.Clear();
            bag[AttributeTag.ModelName] = "PXI-3";
            Assert.Empty(changes);
        }

        [Fact]
        public void AbsentModelIsWritableButNotVisible()
        {
            var bag = new PropertyBag();
            var manager = new SysApiPropertyGroupManager(bag);
            // The bag has no SlotNumber, so this model wraps a property that is absent.
            manager.AddModelsToGroup("g", new SingleValuePropertyModel(bag, AttributeTag.SlotNumber));

            manager.SetIsWritable(true, "g");
            manager.SetShouldDisplay(true, "g");

            // The writable flag holds for the absent property, but visibility also needs the
            // property to exist. A group name never added reports false rather than throwing.
            Assert.True(manager.AreAnyWritable("g"));
            Assert.False(manager.AreAnyVisible("g"));
            Assert.False(manager.AreAnyWritable("unknown"));
        }
    }
}
