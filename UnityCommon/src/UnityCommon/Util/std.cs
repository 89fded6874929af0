/*
 * A pair of values, named as in C++'s std::pair.
 */
namespace UnityCommon.Util.std {
public class pair<A, B> {
    public A first;
    public B second;

    public pair(A first, B second) {
        this.first = first;
        this.second = second;
    }
}
}
