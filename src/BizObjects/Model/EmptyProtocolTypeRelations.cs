/*
 * Carries three independent boolean flags that callers set and read; the class has no logic of its
 * own.
 */
namespace Veldabex.BizObjects.Model
{
    public class EmptyProtocolTypeRelations
    {
        public bool HasEmptyMethod { get; set; }
        public bool HasEmptyMedia { get; set; }
        public bool HasEmptyTarget { get; set; }
    }
}
