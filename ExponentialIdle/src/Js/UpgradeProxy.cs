/*
 * Gives scripts a view of one Buyable. Getters read it directly, and setters first run
 * AssertPropertiesModifiable or AssertActionsAllowed, plus range or null checks, before writing to
 * it. Script functions for descriptions, info, refund checks and the bought, refunded and
 * boughtOrRefunded callbacks are wrapped by FunctionCallHelper under labels built in
 * GetFunctionName. buy and refund go through Services, while the level setter calls Buyable.Buy
 * and Refund itself. ForcedMaxLevel and the maxLevel setter together keep MaxLevel at or below the
 * forced cap, and OnMaxLevelChanged is called after each accepted maxLevel write.
 */
using System;
using ExponentialIdle.Controller;

namespace ExponentialIdle.Js
{
    /// <summary>
    /// Script-facing wrapper around a Buyable. Setters that change the upgrade's definition require
    /// canModifyProperties. buy, refund and isAutoBuyable require AreActionsAllowed. Either check
    /// throws through ExceptionHelper when it fails.
    /// </summary>
    public class UpgradeProxy
    {
        /// <summary>
        /// Within this class the type only picks the word shown in GetFunctionName labels.
        /// </summary>
        public enum UpgradeType
        {
            Regular,
            Permanent,
            Milestone,
            Singular,
            Other
        }

        private Services _services;
        private Buyable _buyable;
        private UpgradeType _upgradeType;
        /// <summary>
        /// The currency and cost proxies are built once in the constructor, so the currency and
        /// cost getters return the same instance on every read.
        /// </summary>
        private CurrencyProxy _currency;
        private CostProxy _cost;
        /// <summary>
        /// Set only by the constructor. When false, the level, maxLevel, isAvailable, description,
        /// info, refund-check and callback setters all throw.
        /// </summary>
        private bool _canModifyProperties;
        internal bool AreActionsAllowed { get; private set; }
        /// <summary>
        /// Lowering the cap goes through the public maxLevel setter. Its checks apply and
        /// OnMaxLevelChanged fires. Raising the cap leaves maxLevel unchanged.
        /// </summary>
        internal int ForcedMaxLevel
        {
            get { return _forcedMaxLevel; }
            set
            {
                // The field is written before maxLevel is lowered, because the maxLevel setter
                // clamps with Math.Min(value, ForcedMaxLevel) and would otherwise use the old cap.
                // If that setter throws, the new cap stays stored while MaxLevel is unchanged.
                _forcedMaxLevel = value;
                if (maxLevel > _forcedMaxLevel)
                {
                    maxLevel = _forcedMaxLevel;
                }
            }
        }
        /// <summary>
        /// int.MaxValue means no cap imposed on scripts.
        /// </summary>
        private int _forcedMaxLevel = int.MaxValue;
        /// <summary>
        /// Called with a null check after MaxLevel has been written, even when the written value
        /// equals the old one.
        /// </summary>
        internal Action OnMaxLevelChanged;

        internal UpgradeProxy(Services services, Buyable buyable, UpgradeType upgradeType, bool areActionsAllowed, bool canModifyProperties)
        {
            _services = services;
            _buyable = buyable;
            _upgradeType = upgradeType;
            _currency = new CurrencyProxy(_buyable.CurrencyModel, true);
            _cost = new CostProxy(_buyable.CostModel);
            AreActionsAllowed = areActionsAllowed;
            _canModifyProperties = canModifyProperties;
        }

        public int id
        {
            get { return _buyable.Id; }
            // Assignment always throws, so scripts can read id but never change it.
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        public int level
        {
            // Reports BoughtLevel, the same count Buyer starts from when pricing purchases and
            // refunds.
            get { return _buyable.BoughtLevel; }
            // Moves BoughtLevel by the difference through Buyable.Buy/Refund directly, not through
            // Services as buy()/refund() do. Setting the current level refunds zero.
            set
            {
                AssertPropertiesModifiable();
                // Valid range is 0..maxLevel inclusive.
                AssertLevel(value);

                // From 3 to 5 this buys 2 levels. From 5 to 2 it refunds 3.
                if (value > _buyable.BoughtLevel)
                {
                    _buyable.Buy(value - _buyable.BoughtLevel);
                }
                else
                {
                    _buyable.Refund(_buyable.BoughtLevel - value);
                }
            }
        }

        public int maxLevel
        {
            get { return _buyable.MaxLevel; }
            set
            {
                AssertPropertiesModifiable();
                AssertMaxLevel(value);

                // Validated before clamping, so a value above ForcedMaxLevel is silently lowered
                // rather than rejected.
                _buyable.MaxLevel = Math.Min(value, ForcedMaxLevel);
                OnMaxLevelChanged?.Invoke();
            }
        }

        public bool isAvailable
        {
            get { return _buyable.IsAvailable; }
            set
            {
                AssertPropertiesModifiable();
                // Buyer.BuyAll and IsAnyAffordable skip buyables whose IsAvailable is false.
                _buyable.IsAvailable = value;
            }
        }

        public bool isAutoBuyable
        {
            get { return _buyable.IsAutoBuyable; }
            set
            {
                // Guarded by the action check, not the property check. Buyer.BuyAll only takes
                // buyables with IsAutoBuyable set, unless ignoreToggle is true.
                AssertActionsAllowed();
                _buyable.IsAutoBuyable = value;
            }
        }

        public object getDescription
        {
            // Always hands scripts a callable taking a level. With no dynamic description, it
            // wraps the static Description and ignores the argument.
            get
            {
                if (_buyable.GetDynamicDescription != null)
                {
                    // Returns the stored delegate itself, whether it came from a script function
                    // or from the description setter.
                    return _buyable.GetDynamicDescription;
                }

                return new Func<int, string>(_ => _buyable.Description);
            }

            set
            {
                AssertPropertiesModifiable();
                // Null is rejected, so through this proxy a dynamic description can only be
                // replaced, never cleared.
                this.AssertNotNull(value, "getDescription");

                // The name passed here labels the script function, for example "getDescription
                // (type: Regular, upgrade id: 3)".
                FunctionCallHelper.CreateFunc(
                    _services.Context,
                    GetFunctionName("getDescription"),
                    value,
                    (Func<int, string> c) => _buyable.GetDynamicDescription = c,
                    () => "");
            }
        }

        public string description
        {
            get
            {
                if (_buyable.GetDynamicDescription != null)
                {
                    // The string form evaluates the dynamic description at level 1.
                    return _buyable.GetDynamicDescription(1);
                }

                return _buyable.Description;
            }

            set
            {
                AssertPropertiesModifiable();
                this.AssertNotNull(value, "description");
                // Replaces any getDescription function with a constant one, so the static
                // Description is no longer read.
                _buyable.GetDynamicDescription = _ => value;
            }
        }

        public object getInfo
        {
            get
            {
                if (_buyable.GetInfo != null)
                {
                    // Returns the stored delegate, which the info setter may have set to a
                    // constant.
                    return _buyable.GetInfo;
                }

                // Unset means empty info for every level.
                return new Func<int, string>(_ => "");
            }

            set
            {
                AssertPropertiesModifiable();
                this.AssertNotNull(value, "getInfo");

                FunctionCallHelper.CreateFunc(
                    _services.Context,
                    GetFunctionName("getInfo"),
                    value,
                    (Func<int, string> c) => _buyable.GetInfo = c,
                    () => "");
            }
        }

        public string info
        {
            get
            {
                if (_buyable.GetInfo != null)
                {
                    // Like description, the string form evaluates the function at level 1.
                    return _buyable.GetInfo(1);
                }

                return "";
            }

            set
            {
                // Unlike the other setters, the null check runs before the property check here, so
                // a null on a locked proxy reports the null error.
                this.AssertNotNull(value, "info");
                AssertPropertiesModifiable();
                // Replaces any getInfo function with a constant one.
                _buyable.GetInfo = _ => value;
            }
        }

        public object canBeRefunded
        {
            get
            {
                if (_buyable.CanBeRefunded != null)
                {
                    // Returns the stored predicate, which Buyer.Refund calls with the requested
                    // amount.
                    return _buyable.CanBeRefunded;
                }

                // Unset means every refund amount is allowed, matching Buyer.Refund's null check.
                return new Func<int, bool>(_ => true);
            }

            set
            {
                AssertPropertiesModifiable();
                this.AssertNotNull(value, "canBeRefunded");

                FunctionCallHelper.CreateFunc(
                    _services.Context,
                    GetFunctionName("canBeRefunded"),
                    value,
                    (Func<int, bool> c) => _buyable.CanBeRefunded = c,
                    () => true);
            }
        }

        /// <summary>
        /// Write-only. Null detaches the callback.
        /// </summary>
        public object bought
        {
            set
            {
                AssertPropertiesModifiable();

                // Null is accepted here, unlike in the function-valued setters above.
                if (value == null)
                {
                    _buyable.Bought = null;
                }
                else
                {
                    // CreateAction stores the wrapped script function through the setter lambda.
                    // The Buyable's delegate reads callbackLocal at call time and passes the level
                    // boxed as object.
                    Action<object> callbackLocal = null;

                    FunctionCallHelper.CreateAction<Action<int>>(
                        _services.Context,
                        GetFunctionName("bought"),
                        value,
                        (object c) => callbackLocal = (Action<object>)c);

                    _buyable.Bought = l => callbackLocal(l);
                }
            }
        }

        /// <summary>
        /// Same pattern as bought, storing into Buyable.Refunded under the label "refunded".
        /// </summary>
        public object refunded
        {
            set
            {
                AssertPropertiesModifiable();

                if (value == null)
                {
                    _buyable.Refunded = null;
                }
                else
                {
                    Action<object> callbackLocal = null;

                    FunctionCallHelper.CreateAction<Action<int>>(
                        _services.Context,
                        GetFunctionName("refunded"),
                        value,
                        (object c) => callbackLocal = (Action<object>)c);

                    _buyable.Refunded = l => callbackLocal(l);
                }
            }
        }

        /// <summary>
        /// Same pattern again, storing into Buyable.BoughtOrRefunded.
        /// </summary>
        public object boughtOrRefunded
        {
            set
            {
                AssertPropertiesModifiable();

                if (value == null)
                {
                    _buyable.BoughtOrRefunded = null;
                }
                else
                {
                    Action<object> callbackLocal = null;

                    FunctionCallHelper.CreateAction<Action<int>>(
                        _services.Context,
                        GetFunctionName("boughtOrRefunded"),
                        value,
                        (object c) => callbackLocal = (Action<object>)c);

                    _buyable.BoughtOrRefunded = l => callbackLocal(l);
                }
            }
        }

        public CurrencyProxy currency
        {
            get { return _currency; }
            // Assignment always throws, so the proxy object itself cannot be swapped.
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        public CostProxy cost
        {
            get { return _cost; }
            set { ExceptionHelper.ThrowErrorPropertyModified(); }
        }

        public void buy(int amount)
        {
            AssertActionsAllowed();
            // Unlike the level setter, the purchase goes through Services, and amount is not
            // range-checked here.
            _services.Buy(_buyable, amount);
        }

        public void refund(int amount)
        {
            AssertActionsAllowed();
            _services.Refund(_buyable, amount);
        }

        /// <summary>
        /// Hands the wrapped Buyable back to engine code, bypassing every check in this class.
        /// </summary>
        internal Buyable ToBuyable()
        {
            return _buyable;
        }

        private void AssertActionsAllowed()
        {
            if (!AreActionsAllowed)
            {
                ExceptionHelper.ThrowErrorActionNotAllowed();
            }
        }

        private void AssertPropertiesModifiable()
        {
            if (!_canModifyProperties)
            {
                ExceptionHelper.ThrowErrorPropertyModified();
            }
        }

        /// <summary>
        /// With maxLevel 10, levels 0 through 10 pass, while -1 and 11 throw.
        /// </summary>
        private void AssertLevel(int level)
        {
            if (level < 0)
            {
                ExceptionHelper.Throw("The property 'level' cannot be negative.");
            }
            if (level > maxLevel)
            {
                ExceptionHelper.Throw("The property 'level' cannot be greater than 'maxLevel'.");
            }
        }

        /// <summary>
        /// The parameter hides the maxLevel property, while level is the current BoughtLevel. With
        /// level 4, a cap of 4 passes and 3 throws.
        /// </summary>
        private void AssertMaxLevel(int maxLevel)
        {
            if (maxLevel < 0)
            {
                ExceptionHelper.Throw("The property 'maxLevel' cannot be negative.");
            }
            if (maxLevel < level)
            {
                ExceptionHelper.Throw("The property 'maxLevel' cannot be lower than the current level.");
            }
        }

        private void AssertNotNull<T>(T obj, string name) where T : class
        {
            if (obj == null)
            {
                ExceptionHelper.Throw("'" + name + "' cannot be null.");
            }
        }

        /// <summary>
        /// Label for script errors, for example "bought (type: Milestone, upgrade id: 7)".
        /// UpgradeType.Other is shown as "Unknown".
        /// </summary>
        private string GetFunctionName(string functionName)
        {
            string name = functionName + " (type: ";
            // There is no default branch, so a value outside the five members leaves the type part
            // of the label empty.
            switch (_upgradeType)
            {
                case UpgradeType.Regular:
                    name += "Regular";
                    break;
                case UpgradeType.Permanent:
                    name += "Permanent";
                    break;
                case UpgradeType.Milestone:
                    name += "Milestone";
                    break;
                case UpgradeType.Singular:
                    name += "Singular";
                    break;
                case UpgradeType.Other:
                    name += "Unknown";
                    break;
            }
            name += ", upgrade id: " + id + ")";
            return name;
        }
    }
}
