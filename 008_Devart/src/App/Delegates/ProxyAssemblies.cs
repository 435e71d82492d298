/*
 * Declares a DbObject factory delegate that takes a caching flag, and a typed action delegate over
 * DbObject subtypes.
 */
using Devart.DbForge.DbObjects;

namespace App.Delegates
{
  internal delegate object DbObjectFactory(DbObject dbObject, bool cacheObjects);
}

namespace App.Actions
{
  internal delegate void DbObjectAction<TDbObject>(TDbObject dbObject) where TDbObject : DbObject;
}
