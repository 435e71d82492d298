/*
 * Carries the failure message when a signature check rejects input.
 */
using System;

internal class SignatureException : System.Exception {
	public SignatureException(string message) : base(message) {
	}
}
