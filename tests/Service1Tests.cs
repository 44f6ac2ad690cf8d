using Xunit;

public class Service1Tests
{
    [Fact]
    public void GetVersionAnswers3() => Assert.Equal(3.0, Soap.Call<double>(Soap.Service1, "GetVersion"));
}
