/*
 * Resolves an identifier to itself after the position assigner assigns its position.
 */
namespace IBM.XMS.Match.Selector.Impl {
  internal class MinimalResolver : IResolver {
    public virtual ISelector Resolve(Identifier id, IPositionAssigner positionAssigner) {
      positionAssigner.Assign(id);
      return id;
    }
  }
}
