/*
 * Holds a key length, a base element parsed from caller bytes, and elements parsed from fixed
 * curve constants, all decoded through a shared ElementRegistry. The constructor registers the
 * entry with that registry, then parses every element and precomputes two values from the base
 * element. Equality rests on the key length and the base element, and hashing on the base element
 * alone, so entries built from the same bytes and length compare equal.
 */
using bKLXomopvOH0BnGriqc;
using NTn31loe0HCv9Dcwb5X;
using YmhB7QoxG8R4eNCSieg;

namespace Cryptography.KeyCache
{
    internal class KeyCacheEntry
    {
        public readonly FieldElement IdentityValue;
        public readonly FieldElement OffsetValue;
        public readonly FieldElement Generator;

        public readonly FieldElement OrderValue;
        public readonly FieldElement BaseValue;
        public readonly FieldElement ExponentValue;
        public readonly FieldElement ModulusValue;

        private readonly int keyLength;
        private readonly FieldElement baseField;
        private readonly FieldElement generatorPower;
        private readonly FieldElement exponentPower;
        private readonly ElementRegistry registry;

        public KeyCacheEntry(int length, byte[] bytes, ElementRegistry c)
        {
            keyLength = length;
            // registry must be assigned before any ParseElement call, since parsing decodes
            // through it; Add runs before any element field is set.
            registry = c;
            registry.Add(this);
            baseField = ParseElement(bytes);
            IdentityValue = ParseElement(CurveConstants.B);
            OffsetValue = ParseElement(CurveConstants.Bi);
            Generator = ParseElement(CurveConstants.B2);
            OrderValue = ParseElement(CurveConstants.B160);
            BaseValue = ParseElement(CurveConstants.B320);
            ExponentValue = ParseElement(CurveConstants.B640);
            ModulusValue = ParseElement(CurveConstants.B2E255);
            // Both derived values are computed once here from baseField, and their getters return
            // them without recomputing.
            generatorPower = baseField.Add(Generator);
            exponentPower = baseField.Add(BaseValue).Combine(ExponentValue);
        }

        public FieldElement ParseElement(byte[] bytes)
        {
            return registry.Decode(bytes);
        }

        public int GetKeyLength()
        {
            return keyLength;
        }

        public FieldElement GetBaseField()
        {
            return baseField;
        }

        public FieldElement GetGeneratorPower()
        {
            return generatorPower;
        }

        public FieldElement GetExponentPower()
        {
            return exponentPower;
        }

        public ElementRegistry GetRegistry()
        {
            return registry;
        }

        public override int GetHashCode()
        {
            // Hashing only baseField stays consistent with Equals, because equal entries always
            // have equal baseField values.
            return baseField.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is KeyCacheEntry info))
            {
                return false;
            }

            return keyLength == info.keyLength && baseField.Equals(info.baseField);
        }
    }
}
