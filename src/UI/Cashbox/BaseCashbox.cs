/*
 * Gives deposit screens one way to show native pickers and prompts. ShowPicker stores the list it
 * shows, with an optional trailing add-item, so OnPickerSelected can map the chosen index back to
 * a string. That string goes to OnNumberSelectedAction, while the add-item opens the phone prompt
 * whose answer reaches OnAddMobileAction. The sum prompt answers to OnEnterSumAction. pickerItems
 * and pickerHasAddButton carry state from one ShowPicker to its selection callback, so a second
 * picker opened before the first answers replaces them.
 */
using UnityEngine;

namespace UI.Cashbox
{
    /// <summary>
    /// Base of the deposit screen: shows the native pickers and prompts and routes their answers
    /// to the On*Action methods.
    /// </summary>
    public abstract class BaseCashbox : BaseController
    {
        private string[] pickerItems;
        private bool pickerHasAddButton;

        public abstract void TogglePaymentType(PaymentType paymentType);

        public abstract void OnEnterSumAction(string value, string button);

        public abstract string[] GetPickerItems();

        public abstract void OnNumberSelectedAction(string value);

        public abstract void OnAddMobileAction(string value, string button);

        /// <summary>
        /// A given addButton text is shown as the last item; picking it opens the phone prompt.
        /// A selected index of -1 (value not in the list) starts on the first item.
        /// </summary>
        protected void ShowPicker(string[] items, int selected, string title, string addButton)
        {
            pickerHasAddButton = !string.IsNullOrEmpty(addButton);
            pickerItems = items;
            if (pickerHasAddButton)
            {
                // The add-button text is appended to a copy, so the caller's array is untouched;
                // e.g. items {"A","B"} with "Add" shows three entries, and index 2 opens the phone
                // prompt.
                pickerItems = new string[items.Length + 1];
                items.CopyTo(pickerItems, 0);
                pickerItems[items.Length] = addButton;
            }

            // Both divisions are on ints before conversion; e.g. a width of 1080 gives a 540 by 77
            // rect, centred horizontally and 77 from the top.
            float width = Screen.width / 2;
            float height = Screen.width / 14;
            var rect = new Rect((Screen.width - width) / 2, height, width, height);
            NativePicker.Instance.ShowSimplePicker(rect, pickerItems, selected > -1 ? selected : 0, title,
                                                   Constants.DialogCancelButton, Constants.DialogOkayButton,
                                                   null, OnPickerSelected, OnPickerCanceled);
        }

        protected void ShowNumberPicker(string[] items, int selected, string title, string addButton)
        {
            ShowPicker(items, selected, title, addButton);
        }

        protected void ShowPhoneNumber()
        {
            NativeDialogs.Instance.ShowPromptMessageBox(Constants.NativeInputPhoneHeader, string.Empty, string.Empty,
                                                        new[] { Constants.DialogCancelButton, Constants.DialogOkayButton },
                                                        false, OnAddMobileAction);
        }

        protected void ShowSumPopup(string message)
        {
            NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, message, string.Empty,
                                                        new[] { Constants.DialogCancelButton, Constants.DialogOkayButton },
                                                        false, OnEnterSumAction);
        }

        protected void ShowSimplePopup(string title, string message)
        {
            NativeDialogs.Instance.ShowMessageBox(title, message, new[] { Constants.DialogOkayButton }, false,
                                                  delegate(string button) { });
        }

        private void OnPickerSelected(long value)
        {
            var index = (int)value;
            // The add-item check comes first because its index is also in range; indices outside
            // the list are ignored.
            if (pickerHasAddButton && index == pickerItems.Length - 1)
            {
                ShowPhoneNumber();
            }
            else if (index >= 0 && index < pickerItems.Length)
            {
                OnNumberSelectedAction(pickerItems[index]);
            }
        }

        private void OnPickerCanceled()
        {
            LogUtil.D("[BaseCashbox] picker canceled");
        }
    }
}
