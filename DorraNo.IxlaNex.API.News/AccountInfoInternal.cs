/*
 * Holds one account's number, access level, days to expire and entitled wires, and reads or writes
 * those fields only under one private lock. The constructor stores the wire list it is given as
 * the internal list. It then builds an external list from WireSources.Clone of that list, dropping
 * the first wire described as "AMC Admin" and any later wire that repeats an earlier wire's code.
 * EntitledWires returns the external list and EntitledWiresInternal the internal one. The account
 * number starts at the -1 marker, which ResetAccountNumber restores and both IsAccountNumberValid
 * overloads test for.
 */
namespace DorraNo.IxlaNex.API.News
{
    using System;
    using System.Collections.Generic;

    internal class AccountInfoInternal : IAccountInfoInternal
    {

        /// <summary>
        /// Guards all instance fields; Clone gives each copy its own lock object.
        /// </summary>
        private object m_SyncLock = new object();

        /// <summary>
        /// Private fields. 
        /// </summary>
        private static readonly int InvalidAccountNumb = -1;
        /// <summary>
        /// Left at -1 by the parameterless constructor, so such an object reports an invalid
        /// account until ShallowCopy fills it in. A real account number of -1 passed to the
        /// constructor also reads as invalid.
        /// </summary>
        private int m_AcctNumb = InvalidAccountNumb;
        private int m_AccessLevel;
        private int m_Days2Expire;
        private List<IWireInfo> m_EntitledWiresInternal = new List<IWireInfo>();
        private List<IWireInfo> m_EntitledWiresExternal = new List<IWireInfo>();


        public AccountInfoInternal() { }

        public AccountInfoInternal(int acctnumb, int accesslevel, int days2expire, List<IWireInfo> entitledwires)
        {
            m_AcctNumb = acctnumb;
            m_AccessLevel = accesslevel;
            m_Days2Expire = days2expire;
            // The given list is stored, not copied, so later changes made through the caller's
            // reference show through EntitledWiresInternal.
            m_EntitledWiresInternal = entitledwires;
            m_EntitledWiresExternal = WireSources.Clone(m_EntitledWiresInternal);

            /* rule 1. Remove "AMC Admin" strictly */
            foreach (IWireInfo wire in m_EntitledWiresExternal)
            {
                if (wire.Description.Equals("AMC Admin"))
                {
                    // The loop exits right after removing, because continuing a foreach over a
                    // changed List throws. So only the first wire whose Description equals "AMC
                    // Admin" exactly (case-sensitive) is removed.
                    m_EntitledWiresExternal.Remove(wire);
                    break;
                }
            }

            /* rule 2. On the case of wires that have the same WireCode, keep only the first one */
            List<IWireInfo> toberemoved = new List<IWireInfo>();
            {
                // Codes are collected in list order, so the first wire with each code is kept and
                // later ones are queued; codes A, B, A, C leave A, B, C. Removal waits until the
                // scan ends because the list cannot change under its own foreach.
                List<string> wirecodes = new List<string>();
                foreach (IWireInfo wire in m_EntitledWiresExternal)
                {
                    if (wirecodes.Contains(wire.Code))
                    {
                        toberemoved.Add(wire);
                    }
                    else
                    {
                        wirecodes.Add(wire.Code);
                    }
                }

                foreach (IWireInfo wire in toberemoved)
                {
                    m_EntitledWiresExternal.Remove(wire);
                }
            }
        }

        /// <summary>
        /// Account number.
        /// </summary>
        public int AccountNumber
        {
            get
            {
                int operationResult;
                lock (this.m_SyncLock)
                {
                    operationResult = this.m_AcctNumb;
                }
                return operationResult;
            }
        }

        /// <summary>
        /// Access level. 
        /// </summary>
        public int AccessLevel
        {
            get
            {
                int operationResult;
                lock (this.m_SyncLock)
                {
                    operationResult = this.m_AccessLevel;
                }
                return operationResult;
            }

        }

        /// <summary>
        /// Days to expire. 
        /// </summary>
        public int DaysToExpire
        {
            get
            {
                int operationResult;
                lock (this.m_SyncLock)
                {
                    operationResult = this.m_Days2Expire;
                }
                return operationResult;
            }

        }

        /// <summary>
        /// List of WireInfo that user account is entitled to.
        /// </summary>
        public List<IWireInfo> EntitledWires
        {
            get
            {
                List<IWireInfo> operationResult;
                lock (this.m_SyncLock)
                {
                    // Returns the filtered list itself, not a copy.
                    operationResult = m_EntitledWiresExternal;
                }
                return operationResult;
            }
        }

        public List<IWireInfo> EntitledWiresInternal
        {
            get
            {
                /* No need to clone */
                List<IWireInfo> operationResult;
                lock (this.m_SyncLock)
                {
                    operationResult = m_EntitledWiresInternal;
                }
                return operationResult;
            }
        }

        public void ResetAccountNumber()
        {
            lock (this.m_SyncLock)
            {
                // IsAccountNumberValid tests against this invalid marker.
                m_AcctNumb = InvalidAccountNumb;
            }
        }

        #region IAccountNumber interface implementation

        public bool IsAccountNumberValid(out int acct)
        {
            bool operationResult;
            lock (this.m_SyncLock)
            {
                acct = m_AcctNumb;
                // The out value is set even when the result is false, and is then -1.
                operationResult = (InvalidAccountNumb != m_AcctNumb);
            }
            return operationResult;
        }

        public bool IsAccountNumberValid()
        {
            bool operationResult;
            lock (this.m_SyncLock)
            {
                operationResult = (InvalidAccountNumb != m_AcctNumb);
            }
            return operationResult;
        }

        #endregion


        /* <summary>
            Copy all the members of the input IAccountInfoInternal object to this account info object. 
          </summary> */
        public void ShallowCopy(IAccountInfoInternal o)
        {
            // Only this object's lock is held while o's properties are read one by one. Both lists
            // are taken by reference, not cloned, so afterwards the two objects hold the same
            // lists.
            lock (this.m_SyncLock)
            {
                this.m_AcctNumb = o.AccountNumber;
                this.m_AccessLevel = o.AccessLevel;
                this.m_Days2Expire = o.DaysToExpire;
                this.m_EntitledWiresInternal = o.EntitledWiresInternal;
                this.m_EntitledWiresExternal = o.EntitledWires;
            }
        }

        public object Clone()
        {
            AccountInfoInternal clone =  base.MemberwiseClone() as AccountInfoInternal;
            // MemberwiseClone copied the lock reference too; without a fresh one, the clone and
            // the original would block each other.
            clone.m_SyncLock = new object();
            // The lists are read through the properties, which take this object's lock, and
            // replaced with WireSources.Clone results; the ints come from MemberwiseClone.
            clone.m_EntitledWiresInternal = WireSources.Clone(this.EntitledWiresInternal);
            clone.m_EntitledWiresExternal = WireSources.Clone(this.EntitledWires);
            return clone;
        }
    }
}
