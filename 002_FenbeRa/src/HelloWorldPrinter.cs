/*
 * Declares a class whose constructor and print method do nothing.
 */
namespace FenbeRa;

public class HelloWorldPrinter
{
    public HelloWorldPrinter()
    {
        
    }

    public void PrintHelloWorld()
    {
    }
}
