/*
 * Holds an Edwards curve's fixed constants and its neutral point in three point layouts, and turns
 * 32-byte encodings into PointTable objects. Every value is derived once in the constructor, so
 * all points built through one context share them. DecodePoint and DecodeNegatedPoint can run
 * Precompute before handing the point back.
 */
using System;

internal class CurveContext {
	private readonly CurveDomain curve;
	private readonly CurvePoint edwardsD;
	private readonly CurvePoint doubledEdwardsD;
	private readonly CurvePoint sqrtMinusOne;
	private readonly PointTable identityP2;
	private readonly PointTable identityP3;
	private readonly PointTable identityPrecomputed;
	public CurveContext(CurveDomain domain, byte[] edwardsDBytes, CurvePoint sqrtMinusOneElement) {
		this.curve = domain;
		this.edwardsD = domain.Decode(edwardsDBytes);
		// 2d is computed once here, so point arithmetic can read it instead of adding d to itself
		// on each use.
		this.doubledEdwardsD = this.edwardsD.Add(this.edwardsD);
		this.sqrtMinusOne = sqrtMinusOneElement;
		CurvePoint zero = domain.Zero;
		CurvePoint one = domain.One;
		// The three identity points are built only from zero and one, and GetForm hands out these
		// same cached instances.
		this.identityP2 = PointTable.FromProjective(this, zero, one, one);
		this.identityP3 = PointTable.FromExtended(this, zero, one, one, zero);
		this.identityPrecomputed = PointTable.FromPrecomputed(this, one, one, zero);
	}
	public CurveDomain Curve() {
		return this.curve;
	}
	public CurvePoint EdwardsD() {
		return this.edwardsD;
	}
	public CurvePoint DoubledEdwardsD() {
		return this.doubledEdwardsD;
	}
	public CurvePoint SqrtMinusOne() {
		return this.sqrtMinusOne;
	}
	public PointTable GetForm(PointTable.Representation form) {
		PointTable result;
		switch (form) {
		case PointTable.Representation.P2:
			result = this.identityP2;
			break;
		case PointTable.Representation.P3:
			result = this.identityP3;
			break;
		case PointTable.Representation.PRECOMP:
			result = this.identityPrecomputed;
			break;
		// Any other Representation value yields null, so callers must check the result.
		default:
			result = null;
			break;
		}
		return result;
	}
	public PointTable DecodePoint(byte[] data, bool precompute) {
		PointTable point = new PointTable(this, data, false);
		if (precompute) {
			point.Precompute(true);
		}
		return point;
	}
	public PointTable DecodeNegatedPoint(byte[] data, bool precompute) {
		// The true flag requests the negated point, which Ed25519PublicKey.Verify relies on.
		PointTable point = new PointTable(this, data, true);
		if (precompute) {
			point.Precompute(true);
		}
		return point;
	}
	public override int GetHashCode() {
		// Uses the same three fields as EqualsContext, so equal contexts give equal hashes.
		return this.curve.GetHashCode() ^ this.edwardsD.GetHashCode() ^ this.sqrtMinusOne.GetHashCode();
	}
	public bool EqualsContext(object obj) {
		if (obj == this) {
			return true;
		}
		CurveContext other = obj as CurveContext;
		return other != null && this.curve.Equals(other.Curve()) && this.edwardsD.Equals(other.EdwardsD()) && this.sqrtMinusOne.Equals(other.SqrtMinusOne());
	}
}
