/*
 * A serializable balance; Pay refuses more than the balance and returns false.
 */
using System;

[Serializable]
public class Wallet {
	public int balance;

	public void Add(int aAmount) {
		balance += aAmount;
	}

	public bool Pay(int aAmount) {
		if (aAmount > balance) {
			return false;
		}
		balance -= aAmount;
		return true;
	}
}
