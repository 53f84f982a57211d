/*
 * Declares an empty public class that has no members or behaviour.
 */
namespace SmartBinder
{
    public class ReflectionWrapper
    {
    }
}
