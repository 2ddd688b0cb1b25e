// Stand-in for the C5 collections library: only the delegate C5.Fun<A,R> that the project uses.
namespace C5
{
    public delegate R Fun<A, R>(A a);
}
