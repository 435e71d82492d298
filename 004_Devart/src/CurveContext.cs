using System;

internal class CurveContext {
	private readonly CurveDomain curve;
	private readonly CurvePoint generator;
	private readonly CurvePoint doubledGenerator;
	private readonly CurvePoint identity;
	private readonly PointTable identityP2;
	private readonly PointTable identityP3;
	private readonly PointTable identityPrecomputed;
	public CurveContext(CurveDomain domain, byte[] generatorBytes, CurvePoint identityPoint) {
		this.curve = domain;
		this.generator = domain.h(generatorBytes);
		this.doubledGenerator = this.generator.wo(this.generator);
		this.identity = identityPoint;
		CurvePoint zero = domain.a;
		CurvePoint one = domain.b;
		this.identityP2 = PointTable.b(this, zero, one, one);
		this.identityP3 = PointTable.c(this, zero, one, one, zero);
		this.identityPrecomputed = PointTable.a(this, one, one, zero);
	}
	public CurveDomain Curve() {
		return this.curve;
	}
	public CurvePoint Generator() {
		return this.generator;
	}
	public CurvePoint DoubledGenerator() {
		return this.doubledGenerator;
	}
	public CurvePoint Identity() {
		return this.identity;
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
		default:
			result = null;
			break;
		}
		return result;
	}
	public PointTable DecodePoint(byte[] data, bool precompute) {
		PointTable point = new PointTable(this, data, false);
		if (precompute) {
			point.a(true);
		}
		return point;
	}
	public PointTable DecodePrecomputedPoint(byte[] data, bool precompute) {
		PointTable point = new PointTable(this, data, true);
		if (precompute) {
			point.a(true);
		}
		return point;
	}
	public override int GetHashCode() {
		return this.curve.GetHashCode() ^ this.generator.GetHashCode() ^ this.identity.GetHashCode();
	}
	public bool EqualsContext(object obj) {
		if (obj == this) {
			return true;
		}
		CurveContext other = obj as CurveContext;
		return other != null && this.curve.Equals(other.Curve()) && this.generator.Equals(other.Generator()) && this.identity.Equals(other.Identity());
	}
}
