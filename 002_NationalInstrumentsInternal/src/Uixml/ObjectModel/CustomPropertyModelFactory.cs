/*
 * Delegate signature that builds a SimplePropertyModel from a PropertyDefinition and a
 * SysApiPropertyGroupManager.
 */
using NationalInstruments.Internal.MAX.ObjectModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    public delegate SimplePropertyModel CustomPropertyModelFactory(PropertyDefinition definition, SysApiPropertyGroupManager manager);
}
