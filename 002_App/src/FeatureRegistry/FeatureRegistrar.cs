/*
 * Registers a fixed list of features with the given container, one AddFeature call per entry. Each
 * feature value comes from mauBBWQVAf9YsECgu8y.GKhB5xqYlk, called with an integer argument, and
 * the container receives the results in the order the calls appear.
 */
using System.Runtime.CompilerServices;
using CnQgpfQN8qrPNvqQCJZ;
using Devart.Shell;

namespace FeatureRegistry
{
    internal class FeatureRegistrar
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterFeatures(IFeaturesContainer container)
        {
            // Each argument goes to GKhB5xqYlk unchanged, and its result goes straight to
            // AddFeature. Reordering these lines changes the order in which the container receives
            // the features.
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1078));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1130));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1156));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1210));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1252));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1306));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1344));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1402));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1448));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1484));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1518));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1562));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1582));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1634));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1696));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1736));
            // This argument is lower than the arguments around it, so the list is not sorted by
            // argument value; keep it in place if the order matters.
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(58));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1784));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1810));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1842));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1878));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1928));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(1980));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2008));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2058));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2108));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2140));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2210));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2242));
            container.AddFeature(mauBBWQVAf9YsECgu8y.GKhB5xqYlk(2292));
        }
    }
}
