/*
 * Drives the deposit screen of the cashbox, where the user picks a payment type (credit card, QIWI
 * or mobile), an amount and a card or phone number, then pays. Every per-type value lives in a
 * three-slot array indexed by the PaymentType cast to int, so switching tabs keeps each type's
 * choices. TogglePaymentType redraws the whole tab from these arrays and from the session's
 * remembered sums and numbers. OnConfirmPayment sends a card or mobile request. On success or
 * failure it re-enables the apply button, saves the chosen sum back to the session and redraws the
 * tab through RefreshPaymentTypeTab.
 */
using System;
using System.Collections.Generic;
using Core.Server;
using Core.Server.http.impl;
using Core.Server.Request;
using Core.Server.Response;
using Core.Server.Response.Сashier;
using UnityEngine;
using UnitySlot;

namespace UI.Cashbox
{
    public class CashInController : BaseCashbox
    {
        /// <summary>
        /// Toggles at indexes 0 to 4 hold preset amounts; any toggle at a higher index is the
        /// free-entry "other sum" slot, and the code treats the last toggle as that slot.
        /// </summary>
        private const int DefaultSumsCount = 5;

        /// <summary>
        /// Selected toggle index per payment type; every type starts on index 1, the second preset
        /// amount.
        /// </summary>
        private int[] sumIndexes = new int[] { 1, 1, 1 };
        /// <summary>
        /// Amount typed into the other-sum slot per payment type; 0 means nothing has been entered,
        /// and the label then shows the "another sum" text.
        /// </summary>
        private int[] otherSums = new int[3];
        /// <summary>
        /// Chosen card or phone number per payment type; empty means not chosen yet, and
        /// TogglePaymentType fills it from the session.
        /// </summary>
        private string[] numbers = new string[3];

        private PaymentType currentPaymentType;

        public UIToggle[] PaymentTypeToggles;
        public UIToggle[] sumsToggles;

        public int[] defaultSumsCreditCardUSD;
        public int[] defaultSumsCreditCardRUB;

        public int[] defaultSumsQiwiUSD;
        public int[] defaultSumsQiwiRUB;

        public int[] defaultSumsMobileUSD;
        public int[] defaultSumsMobileRUB;

        public GameObject cardNumberLabel;
        public GameObject phoneNumberLabel;
        public UILabel numberInput;
        public OpenUrlController paymentUrl;
        public BoxCollider applyCollider;

        /// <summary>
        /// Subscribes before Init so that a bonus popup closing later can reselect a sum; OnDestroy
        /// removes the same listener.
        /// </summary>
        void Start()
        {
            EventMessenger.Instance.AddListener<int>("cashIn_bonusPopupClosed", OnBonusPopupClosed);
            Init();
        }

        /// <summary>
        /// Opens the tab that was active when the controller was last destroyed, since OnDestroy
        /// stores it in the session.
        /// </summary>
        public void Init()
        {
            TogglePaymentType(session.CashierInPaymentType);
        }

        //***** Action event handlers *****//

        public void OnSelectDefaultSum(string name)
        {
            // The toggle's name carries its index, so names must be numeric strings such as "0" to
            // "5"; Convert throws FormatException otherwise.
            ToggleSum(Convert.ToInt16(name));
        }

        /// <summary>
        /// Card numbers always go through the picker, whose list includes the new-card entry.
        /// Mobile numbers go straight to the phone entry dialog when none are saved; otherwise the
        /// picker opens with an add button.
        /// </summary>
        public void OnSelectNumber()
        {
            var items = GetPickerItems();
            var title = IsCreditCard() ? Constants.DialogTitleLbl : Constants.DialogMobileTitleLbl;
            var buttonAdd = IsCreditCard() ? null : Constants.DialogAddButton;

            var index = (int)currentPaymentType;
            var selectedNumber = numbers[index];

            if (IsCreditCard())
            {
                ShowPicker(items, Array.IndexOf(items, selectedNumber), title, buttonAdd);
            }
            else if (items.Length == 0)
            {
                ShowPhoneNumber();
            }
            else
            {
                ShowNumberPicker(items, Array.IndexOf(items, selectedNumber), title, buttonAdd);
            }
        }

        /// <summary>
        /// The billing registration popup takes priority over paying, and no request is sent while
        /// the session asks for registration.
        /// </summary>
        public void OnConfirmPayment()
        {
            if (session.ShowRegisterPopup)
            {
                session.RegistrationPopupType = RegistrationType.Billing;
                PopupManager.Open("RegistrationPopup");
                return;
            }

            var index = (int)currentPaymentType;
            var number = numbers[index];

            if (string.IsNullOrEmpty(number))
            {
                PhoneUtils.ShowToast(Constants.CashboxSelectMobileErrorMessage, true);
                LogUtil.D(Constants.CashboxSelectMobileErrorMessage);
                return;
            }

            var sumIndex = sumIndexes[index];
            // Preset index to amount, for example index 2 with presets {100, 200, 500, 1000, 5000}
            // gives 500, while the last toggle's index of 5 or more uses the typed other sum.
            var sum = sumIndex < DefaultSumsCount ? GetDefaultSums()[sumIndex] : otherSums[index];

            var cashierSettings = GetCashierSettings();

            // Disabling the apply collider blocks repeated taps while the request is in flight;
            // every success, error and URL-failure path turns it back on.
            applyCollider.enabled = false;

            PopupManager.OpenSystemPopup();

            if (IsCreditCard())
            {
                // Choosing the new-card entry sends a null Card, so the server treats it as a
                // fresh card rather than a saved one.
                var request = new CashierPayCardRequest(cashierSettings.Action)
                {
                    Card = numbers[index].Equals(Constants.CashboxNewCard) ? null : numbers[index],
                    Currency = cashierSettings.DepositRange.Currency,
                    Sum = sum
                };

                ServerHelper.SendRequest<CashierPayResponse>(request, delegate(CashierPayResponse data)
                {
                    // A returned link means the payment must finish in a browser page; the page's
                    // result comes back through OnVisaPaymentResponse. Without a link, the charge
                    // is handled as a completed rebilling of a saved card.
                    var url = data.Link;
                    if (!string.IsNullOrEmpty(url))
                    {
                        var opener = paymentUrl.GetComponent<OpenUrlController>();
                        opener.url = url;
                        opener.callback = OnVisaPaymentResponse;
                        opener.failedCallback = OnVisaPaymentFailed;
                        opener.OpenUrl();
                        PopupManager.CloseSystemPopup();
                    }
                    else
                    {
                        OnVisaPaymentResponse("re_bill_visa_ok");
                    }
                }, delegate(ErrorData error)
                {
                    // After an error the settings are fetched again for this type, and the tab is
                    // redrawn before the apply button is re-enabled, so the next attempt uses
                    // fresh deposit limits.
                    ShowError(error, request.GetType().Name);
                    PopupManager.OpenSystemPopup();

                    ServerHelper.GetCashierSettings(GetPaymentTypeAbbr(), delegate
                    {
                        RefreshPaymentTypeTab();
                        applyCollider.enabled = true;
                        PopupManager.CloseSystemPopup();
                    });
                });
            }
            else
            {
                // SaveNumber is true when the number is already stored in the session's mobile
                // list.
                var request = new CashierPayMobileRequest(cashierSettings.Action)
                {
                    Number = StringUtil.ShortMobile(number),
                    Sum = sum,
                    SaveNumber = session.HasMobile(number),
                    Currency = cashierSettings.DepositRange.Currency
                };

                ServerHelper.SendRequest<CashierPayResponse>(request, delegate(CashierPayResponse response)
                {
                    // Bonuses, user info and history refresh in the background; the dialogs below
                    // do not wait for them.
                    ServerHelper.GetBonuses(delegate
                    {
                        ServerHelper.GetUserInfo(delegate
                        {
                            TopBar.Instance.Refresh(true);
                        });

                        ServerHelper.CashierFullHistory(1, delegate
                        {
                            NotificationCenter.Instance.CancelWelcomeNotif();
                        });
                    });

                    // Remembers this number as the confirmed one for the type, so
                    // GetCashInPhoneNumber preselects it next time.
                    session.SetConfirmedPaymentTypeNumber(currentPaymentType, number);

                    if (currentPaymentType.Equals(PaymentType.Mobile))
                    {
                        SaveOtherSum(PaymentType.Mobile, sum);

                        var buttons = new [] { Constants.DialogSmsDirectoryButton, Constants.DialogCloseButton };
                        NativeDialogs.Instance.ShowMessageBox(Constants.TitleSuccess,
                            Constants.MobileBillingSuccessMessage, buttons, false, delegate(string button)
                        {
                            // For mobile payments the system popup stays open until the user
                            // dismisses the success dialog.
                            PopupManager.CloseSystemPopup();
                            if (button.Equals(Constants.DialogSmsDirectoryButton))
                            {
                                PhoneUtils.OpenSmsDirectory();
                            }
                        });
                    }
                    else
                    {
                        // QIWI needs the sum and phone passed to QiwiPopup through the session
                        // before that popup opens.
                        session.PaymentDetails = new PaymentDetails { Sum = sum, PhoneNumber = number};
                        SaveOtherSum(PaymentType.QIWI, sum);
                        PopupManager.CloseSystemPopup();
                        PopupManager.Open("QiwiPopup");
                    }

                    // Redrawing picks up the sum saved by SaveOtherSum just above, so the paid
                    // amount stays selected.
                    RefreshPaymentTypeTab();
                    session.IsCashInDep = true;
                    applyCollider.enabled = true;
                }, delegate(ErrorData error)
                {
                    ShowError(error, request.GetType().Name);
                    PopupManager.CloseSystemPopup();

                    applyCollider.enabled = true;
                });
            }
        }

        /// <summary>
        /// Shows a generic server-error dialog when no validation details came back; otherwise each
        /// validation message is logged and shown in its own dialog.
        /// </summary>
        private void ShowError(ErrorData error, string requestType)
        {
            if (error.ValidationErrDesc == null)
            {
                // No validation errors
                NativeDialogs.Instance.ShowMessageBox(Constants.TitleError,
                    Constants.ServerError, new [] { Constants.DialogOkayButton }, false, delegate(string button) { });
            }
            else
            {
                foreach (var description in error.ValidationErrDesc.Values)
                {
                    LogUtil.W(this, string.Format("[{0}] Error message: [{1}]", requestType, description.Message));
                    NativeDialogs.Instance.ShowMessageBox(Constants.TitleError,
                        description.Message, new [] { Constants.DialogOkayButton }, false, delegate(string button) { });
                }
            }
        }

        // ********** Base cashbox methods ********** //

        public override void TogglePaymentType(PaymentType paymentType)
        {
            // Must be set first, because GetDefaultSums, IsCreditCard and the array indexes below
            // all read it.
            currentPaymentType = paymentType;

            var index = (int)currentPaymentType;
            var defaultSums = GetDefaultSums();

            // Show other sum record

            if (session.TempOtherBillingSum[index] != 0)
            {
                // A remembered other sum wins over a remembered preset index; with neither, the
                // previous selection in sumIndexes stays.
                sumIndexes[index] = sumsToggles.Length - 1;
            }
            else if (session.TempIndexBillingSum[index] != -1)
            {
                sumIndexes[index] = session.TempIndexBillingSum[index];
            }

            // Set labels

            for (var i = 0; i < sumsToggles.Length; i++)
            {
                var toggle = sumsToggles[i];

                // Select checkbox
                if (i == sumIndexes[index])
                {
                    // Only the selected toggle is set here; the other toggles are never set to
                    // false in this method.
                    toggle.value = true;
                }

                // Get label
                var label = toggle.transform.Find("Label").GetComponent<UILabel>();

                // Handle regular sums
                if (i < DefaultSumsCount)
                {
                    var sum = defaultSums[i];
                    label.text = "+" + StringUtil.FormatMoney(sum, true);
                }
                else
                {
                    // Handle other sum
                    var otherSum = otherSums[index];
                    // The session's remembered other sum fills the slot only while no sum was
                    // typed in this controller.
                    if (otherSum == 0 && session.TempOtherBillingSum[index] != 0)
                    {
                        otherSum = session.TempOtherBillingSum[index];
                        otherSums[index] = otherSum;
                    }

                    var sumLabel = "+" + StringUtil.FormatMoney(otherSum, true);
                    // For example, 0 shows the "another sum" prompt, while 750 shows "+" and 750
                    // formatted as money.
                    label.text = otherSum > 0 ? sumLabel : Constants.CashboxAnotherSum;
                }
            }

            // Handle phone/card number

            cardNumberLabel.SetActive(IsCreditCard());
            phoneNumberLabel.SetActive(!IsCreditCard());

            // A number already chosen on this tab is kept; the session supplies one only the first
            // time. Phone numbers are formatted for display, and card numbers are shown as stored.
            if (string.IsNullOrEmpty(numbers[index]))
            {
                if (IsCreditCard())
                {
                    numbers[index] = GetCashInCardNumber(paymentType);
                    numberInput.text = GetCashInCardNumber(paymentType);
                }
                else
                {
                    numbers[index] = GetCashInPhoneNumber(paymentType);
                    numberInput.text = GetCashInPhoneNumber(paymentType);
                }
            }
            else
            {
                numberInput.text = IsCreditCard() ? numbers[index] : StringUtil.FormatMobile(numbers[index]);
            }

            var toggleTab = PaymentTypeToggles[(int)paymentType];
            toggleTab.value = true;
        }

        // ********** Sums ********** //

        private void ToggleSum(int index)
        {
            // Named for its use as the per-type array index, which comes from the payment type,
            // not the currency.
            var currencyIndex = (int)currentPaymentType;

            if (index < DefaultSumsCount)
            {
                // Handle default sums
                sumIndexes[currencyIndex] = index;
            }
            else
            {
                // Handle other sum
                var settings = GetCashierSettings();
                // Any toggle past the presets opens the entry popup with the current deposit
                // limits; sumIndexes changes only once a valid amount is accepted.
                LogUtil.D(string.Format("CashInController: [ToggleSum] min => {0} max => {1}", settings.DepositRange.Min, settings.DepositRange.Max));
                var message = string.Format(Constants.CashboxEnterOtherSumMessage, settings.DepositRange.Min,
                    settings.DepositRange.Max);

                LogUtil.D(string.Format("CashInController: [ToggleSum] message => {0}", message));
                ShowSumPopup(message);
            }
        }

        /// <summary>
        /// Picks the inspector-set preset array for the type and the session currency. The
        /// five-zero array is returned only if the type matches none of the cases.
        /// </summary>
        private int[] GetDefaultSums()
        {
            var sums = new int[DefaultSumsCount];
            switch (currentPaymentType)
            {
                case PaymentType.CreditCard:
                    sums = session.IsUSD ? defaultSumsCreditCardUSD : defaultSumsCreditCardRUB;
                    break;

                case PaymentType.QIWI:
                    sums = session.IsUSD ? defaultSumsQiwiUSD : defaultSumsQiwiRUB;
                    break;

                case PaymentType.Mobile:
                    sums = session.IsUSD ? defaultSumsMobileUSD : defaultSumsMobileRUB;
                    break;
            }

            return sums;
        }

        /// <summary>
        /// This key selects the type's settings in CashierSettingsDictionary and names the type in
        /// server calls.
        /// </summary>
        private string GetPaymentTypeAbbr()
        {
            return IsCreditCard() ? "cc" :
                currentPaymentType.Equals(PaymentType.QIWI) ? "qiwi" : "mk";
        }

        private CashierSettingData GetCashierSettings()
        {
            return session.CashierSettingsDictionary[GetPaymentTypeAbbr()];
        }

        public override void OnEnterSumAction(string value, string button)
        {
            OnEnterSumActionEnd(value, button);
        }

        private void OnEnterSumActionEnd(string value, string button)
        {
            LogUtil.D(string.Format("CashInController: [OnEnterOtherSumAction] value => {0} button => {1}", value, button));

            var index = (int)currentPaymentType;

            // Cancel button

            if (button.Equals(Constants.DialogCancelButton))
            {
                // Tapping the other toggle already moved the check mark to it, so cancelling puts
                // the mark back on the previous selection.
                var currentSumIndex = sumIndexes[index];
                sumsToggles[currentSumIndex].value = true;

                return;
            }

            var sum = 0;
            // A value that cannot be parsed leaves sum at 0, and the range check then rejects it
            // whenever the minimum is above zero.
            int.TryParse(value, out sum);

            var cashierSettings = GetCashierSettings();
            // An out-of-range amount shows a toast and reopens the popup, so the user loops until
            // a valid amount is entered or Cancel is pressed.
            if (sum < cashierSettings.DepositRange.Min || sum > cashierSettings.DepositRange.Max)
            {
                PhoneUtils.ShowToast(Constants.CashboxInputSumErrorMessage, true);
                var message = string.Format(Constants.CashboxEnterOtherSumMessage, cashierSettings.DepositRange.Min,
                    cashierSettings.DepositRange.Max);
                ShowSumPopup(message);
            }
            else
            {
                // The last toggle is the other-sum slot here, so it only matches the
                // DefaultSumsCount checks when there are exactly six toggles.
                var otherSumIndex = sumsToggles.Length - 1;

                sumIndexes[index] = otherSumIndex;
                otherSums[index] = sum;

                var otherLabel = sumsToggles[otherSumIndex].transform.Find("Label").GetComponent<UILabel>();
                otherLabel.text = "+" + StringUtil.FormatMoney(sum, true);
            }
        }

        private bool IsCreditCard()
        {
            return currentPaymentType.Equals(PaymentType.CreditCard);
        }
        // ********** Phone Number ********** //

        public override string[] GetPickerItems()
        {
            string[] values;
            if (IsCreditCard())
            {
                var items = session.RebillCards;
                // The new-card entry is appended when absent, so the card picker always offers
                // paying with a new card.
                if (!items.Contains(Constants.CashboxNewCard))
                {
                    items.Add(Constants.CashboxNewCard);
                }

                values = items.ToArray();
            }
            else
            {
                // Phone numbers are copied into a new list before conversion to an array.
                var items = new List<string>(session.Mobiles);

                values = items.ToArray();
            }
            
            return values;
        }

        public override void OnNumberSelectedAction(string value)
        {
            var index = (int)currentPaymentType;
            numbers[index] = value;

            // The card value is shown unformatted.
            numberInput.text = IsCreditCard() ? value : StringUtil.FormatMobile(value);
        }

        public override void OnAddMobileAction(string value, string button)
        {
            OnAddMobileActionEnd(value, button);
        }

        private void OnAddMobileActionEnd(string value, string button)
        {
            // Any button other than OK dismisses the dialog without change. A number that
            // FormatMobile turns into an empty string shows an error and reopens the entry dialog.
            if (button.Equals(Constants.DialogOkayButton))
            {
                var mobile = StringUtil.FormatMobile(value);
                if (string.IsNullOrEmpty(mobile))
                {
                    PhoneUtils.ShowToast(Constants.PhoneFieldError, true);
                    ShowPhoneNumber();
                }
                else
                {
                    // The formatted number is added to the session list and becomes this tab's
                    // selection.
                    session.AddMobile(mobile);

                    var index = (int)currentPaymentType;
                    numbers[index] = mobile;
                    numberInput.text = StringUtil.FormatMobile(mobile);
                }
            }
        }

        // ********** Notifications ********** //

        private void OnVisaPaymentResponse(string response)
        {
            var index = (int)currentPaymentType;
            var sumIndex = sumIndexes[index];
            // Recomputes the sum the same way as OnConfirmPayment, so it assumes the tab and
            // selection have not changed while the payment page was open.
            var sum = sumIndex < DefaultSumsCount ? GetDefaultSums()[sumIndex] : otherSums[index];

            if ("bill_visa_ok".Equals(response))
            {
                LogUtil.I(this, "Successfull Visa payment.");

                // Only a first-time card payment records the card as the confirmed number; the
                // new-card entry is stored as null.
                session.SetConfirmedPaymentTypeNumber(currentPaymentType, numbers[index].Equals(Constants.CashboxNewCard) ? null : numbers[index]);
                NativeDialogs.Instance.ShowMessageBox(Constants.TitleSuccess, Constants.VisaBillingSuccessMessage,
                    new [] { Constants.DialogOkayButton }, false, delegate(string button)
                {
                    // Balance and settings reload only after the user dismisses the dialog.
                    UpdateUserData();
                    session.IsCashInDep = true;
                });

                SaveOtherSum(PaymentType.CreditCard, sum);
            }
            else if ("re_bill_visa_ok".Equals(response))
            {
                LogUtil.I(this, "Successfull Visa rebilling payment.");

                NativeDialogs.Instance.ShowMessageBox(Constants.TitleSuccess, Constants.VisaReBillingSuccessMessage,
                    new [] { Constants.DialogOkayButton }, false, delegate (string button)
	            {
                    UpdateUserData();
                    session.IsCashInDep = true;
	            });

                SaveOtherSum(PaymentType.CreditCard, sum);
            }
            else if ("bill_visa_fail".Equals(response))
            {
                LogUtil.W(this, "Failed Visa payment.");

                // With a network connection the server's last billing error is shown; without one,
                // or when that text is empty, the generic failure message is used.
                if (PhoneUtils.IsNetworkAvailable())
                {
                    PopupManager.OpenSystemPopup();
                    ServerHelper.GetLastBillingError(GetPaymentTypeAbbr(), delegate(string error)
                    {
                        PopupManager.CloseSystemPopup();
                        var message = string.IsNullOrEmpty(error) ? Constants.VisaBillingFailureMessage : error;
                        ShowSimplePopup(Constants.TitleError, message);
                    });
                }
                else
                {
                    ShowSimplePopup(Constants.TitleError, Constants.VisaBillingFailureMessage);
                }
            }
            else if ("pressedNavClose".Equals(response))
            {
                // Closing the payment page is only logged, without an error popup.
                LogUtil.W(this, string.Format("Back button clicked. Response [{0}]", response));
            }
            else
            {
                LogUtil.W(this, string.Format("Unexpected error. Response [{0}]", response));
                ShowSimplePopup(Constants.TitleError, Constants.UnexpectedServerResponse);
            }

            // Runs for every response, so the apply button is re-enabled and the system popup
            // closed whatever the outcome.
            applyCollider.enabled = true;
            PopupManager.CloseSystemPopup();
        }

        // ********** Other sum ********** //

        private void SaveOtherSum(PaymentType type, int sum)
        {
            // With presets {100, 200, 500, 1000, 5000}, a sum of 500 clears the remembered other
            // sum and stores index 2, while 750 stores 750 and index -1, which TogglePaymentType
            // reads back.
            var sums = GetDefaultSums();
            for (var i = 0; i < sums.Length; i++)
            {
                if (sum == sums[i])
                {
                    session.TempOtherBillingSum[(int)type] = 0;
                    session.TempIndexBillingSum[(int)currentPaymentType] = i;
                    return;
                }
            }

            session.TempOtherBillingSum[(int)type] = sum;
            session.TempIndexBillingSum[(int)type] = -1;
        }

        // ********** Misc. ********** //
        private void OnVisaPaymentFailed()
        {
            // The URL opener reports a failure without a response string, so only the apply button
            // needs restoring.
            applyCollider.enabled = true;
        }

        private void UpdateUserData()
        {
            // The calls are nested so each waits for the previous one. The tab is redrawn only
            // after fresh settings and balance arrive, and the system popup then closes.
            PopupManager.OpenSystemPopup();

            ServerHelper.GetBalance(delegate
            {
                ServerHelper.GetCashierSettings(GetPaymentTypeAbbr(), delegate
                {
                    ServerHelper.GetBonuses(delegate
                    {
                        ServerHelper.GetUserInfo(delegate
                        {
                            ServerHelper.CashierFullHistory(1, delegate
                            {
                                NotificationCenter.Instance.CancelWelcomeNotif();
                                TopBar.Instance.Refresh(true);
                                RefreshPaymentTypeTab();
                                PopupManager.CloseSystemPopup();
                            });
                        });
                    });
                });
            });
        }

        private void RefreshPaymentTypeTab()
        {
            // Redraws the current tab from the arrays and session values without changing the
            // type.
            TogglePaymentType(currentPaymentType);
        }

        void OnDestroy()
        {
            // Stores the active tab so Init reopens it the next time the controller starts.
            session.CashierInPaymentType = currentPaymentType;
            EventMessenger.Instance.RemoveListener<int>("cashIn_bonusPopupClosed", OnBonusPopupClosed);
        }

        /// <summary>
        /// The bonus popup passes an amount, and this selects the matching preset on the tab stored
        /// in the session.
        /// </summary>
        void OnBonusPopupClosed(int sum)
        {
            currentPaymentType = session.CashierInPaymentType;
            TogglePaymentType(currentPaymentType);

            var foundIndex = FindSumIndex(sum);

            if (foundIndex == -1)
            {
                // When the amount is not a preset, the preset equal to the deposit maximum is
                // chosen if one exists. Otherwise the amount, capped at the maximum, goes into the
                // other slot, for example 20000 with a maximum of 15000 gives 15000 at index 5.
                var max = (int)GetCashierSettings().DepositRange.Max;

                foundIndex = DefaultSumsCount;
                //Find index default sum
                if (FindSumIndex(max) != -1)
                {
                    foundIndex = FindSumIndex(max);
                }
                else
                {
                    otherSums[(int) currentPaymentType] = sum > max ? max : sum;

                    var otherLabel = sumsToggles[foundIndex].transform.Find("Label").GetComponent<UILabel>();
                    otherLabel.text = "+" + StringUtil.FormatMoney(otherSums[(int) currentPaymentType], true);
                }
            }

            sumIndexes[(int) currentPaymentType] = foundIndex;
            sumsToggles[sumIndexes[(int) currentPaymentType]].value = true;
        }

        public int FindSumIndex(int sum)
        {
            // Returns the index of the first preset equal to sum, or -1 when none match, including
            // when the preset array is empty.
            int foundIndex = -1;

            var defaultSums = GetDefaultSums();
            for (var i = 0; i < defaultSums.Length; i++)
            {
                if (defaultSums[i] == sum)
                {
                    foundIndex = i;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Returns an empty string when no mobiles are saved, so OnConfirmPayment then refuses to
        /// pay. Otherwise it returns the confirmed number, or the last saved mobile, in display
        /// format.
        /// </summary>
        private string GetCashInPhoneNumber(PaymentType paymentType)
        {
            var result = string.Empty;

            var mobiles = session.Mobiles;
            if (mobiles.Length > 0)
            {
                if (!string.IsNullOrEmpty(session.GetConfirmedPaymentTypeNumber(paymentType)))
                {
                    result = StringUtil.FormatMobile(session.GetConfirmedPaymentTypeNumber(paymentType));
                }
                else
                {
                    result = StringUtil.FormatMobile(mobiles[mobiles.Length - 1]);
                }
            }

            return result;
        }

        private string GetCashInCardNumber(PaymentType paymentType)
        {
            // Defaults to the new-card entry when no saved cards exist. Otherwise it returns the
            // confirmed card, falling back to the last saved card.
            var result = Constants.CashboxNewCard;

            var rebillCards = session.RebillCards.ToArray();
            if (rebillCards.Length > 0)
            {
                if (!string.IsNullOrEmpty(session.GetConfirmedPaymentTypeNumber(paymentType)))
                {
                    result = session.GetConfirmedPaymentTypeNumber(paymentType);
                }
                else
                {
                    result = rebillCards[rebillCards.Length - 1];
                }
            }

            return result;
        }
    }
}
