using MrsFoundationLibrary.Serialize;
using Xunit;

public class PackTests
{
}
