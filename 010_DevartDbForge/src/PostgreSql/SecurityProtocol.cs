/*
 * Names three security protocol choices, None, SSH and SSL, with fixed integer values 0 to 2.
 */
namespace Devart.DbForge.PostgreSql {
    internal enum SecurityProtocol : int {
        None = 0,
        SSH = 1,
        SSL = 2,
    }
}
