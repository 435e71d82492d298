/*
 * Base class for point encoders; a subclass is bound to one CurveDomain through Initialize, which
 * throws if called a second time.
 */
using System;

internal abstract class EncodingBase {
	protected CurveDomain curve;
	public abstract byte[] Encode(CurvePoint point);
	public abstract CurvePoint Decode(byte[] data);
	public abstract bool IsValid(CurvePoint point);
	public void Initialize(CurveDomain domain) {
		if (this.curve != null) {
			throw new InvalidOperationException("already set");
		} else {
			this.curve = domain;
		}
	}
	protected EncodingBase() {
	}
}
