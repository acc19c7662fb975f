using System;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Controls visibility of aspects of the PropertyModel row, i.e. the Action button.
    /// Also conveys information to the UI layer.
    /// </summary>
    public enum PropertyVisibility
    {
        /// <summary>
        /// Property is visible and enabled. Action button appears at first and depends on deletability/writability and revert dirty state.
        /// </summary>
        Visible,
        /// <summary>
        /// Property is visible and always enabled, regardless of underlying item data state. Action button appears at first and depends on underlying state.
        /// </summary>
        AlwaysVisible,
        /// <summary>
        /// Property is hidden, and always disabled. Action button appears at first and depends on deletability/writability and revert dirty state.
        /// </summary>
        Hidden
    }
}
