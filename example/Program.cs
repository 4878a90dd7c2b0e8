// The short example: a console caller of MBaseAccess, its settings in App.config.
// Usage: dotnet run --project example -- verify
//        dotnet run --project example -- CODE [NAME=VALUE ...]   (1722 creates a customer, 1732 updates one)
using MBaseAccess;
using MBaseAccess.Entity;
using System;
using System.Reflection;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for bad arguments, 1 when the host gives no result, and 0 when it
            // answers or accepts.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: verify | CODE [NAME=VALUE ...]");
                return 2;
            }

            MBasePOCSingleton mbase = MBasePOCSingleton.Instance;
            if (args[0] == "verify")
            {
                // An empty input and a header with zero lengths are sent; any non-null result
                // counts as an answer.
                bool answered = mbase.VerifyCitizenID(new VerifyCitizenID(), new MBaseMessage { Header = new MBaseMessageHeader() }) != null;
                Console.WriteLine(answered ? "The host answered." : "The host did not answer.");
                return answered ? 0 : 1;
            }

            CIFAccount cif = new CIFAccount();
            for (int i = 1; i < args.Length; i++)
            {
                // The limit of 2 keeps later '=' signs in the value, so CFEADD=a=b sets "a=b". An
                // argument without '=' yields one part and is refused below.
                string[] pair = args[i].Split('=', 2);
                PropertyInfo property = typeof(CIFAccount).GetProperty(pair[0]);
                if (property == null || pair.Length < 2)
                {
                    Console.WriteLine("CIFAccount has no field " + pair[0] + ", or it has no value: " + args[i]);
                    return 2;
                }
                // Each CIFAccount property is a string, so the typed text is set as it stands.
                property.SetValue(cif, pair[1]);
            }

            DateTime now = DateTime.Now;
            // The date and time come from the local clock as yyyyMMdd and HHmmss text; the other
            // header values are fixed.
            CIFAccountResponse response = mbase.CIFCreation(cif, args[0], "TERM01", "REF0000001", "MBUSER", "12", now.ToString("yyyyMMdd"), now.ToString("HHmmss"));
            if (response == null)
            {
                Console.WriteLine("The result was null. Message: " + mbase.Message);
                return 1;
            }
            Console.WriteLine("The host accepted transaction " + args[0] + ".");
            return 0;
        }
    }
}
