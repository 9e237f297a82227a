/*
 * Serializable wrappers: TestDummyAccountData holds DummyAccounts, which holds an array of
 * AccountInfo entries whose parameterless constructor sets both strings to empty rather than null.
 */
using System;
using UnityEngine;

namespace Delta.DummyClient
{
    [Serializable]
    public class TestDummyAccountData
    {
        public DummyAccounts dummyAccounts;
    }

    [Serializable]
    public class DummyAccounts
    {
        public AccountInfo[] accountInfos;
    }

    [Serializable]
    public class AccountInfo
    {
        public string accountName;
        public string password;

        public AccountInfo()
        {
            accountName = "";
            password = "";
        }
    }
}
