// Stand-in for the phone: starts the activity that [Activity(MainLauncher = true)] marks, as Android does, then
// reads one screen command a line from standard input and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace FieldTech.Phone
{
    static class Program
    {
        const string Commands = "commands: show, tap <text|name>, type <name> <text>, row <n>, draw <x,y> <x,y> ..., answer <button>, back, quit";

        static void Main()
        {
            var phone = Xamarin.Forms.Platform.Android.Phone.Start(Assembly.Load("FieldTech"));
            Console.WriteLine(phone.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 2);
                string argument = words.Length > 1 ? words[1] : "";
                try
                {
                    switch (words[0])
                    {
                        case "show":
                            break;
                        case "tap":
                            phone.Tap(argument);
                            break;
                        case "type":
                            Type(phone, argument.Split(' '));
                            break;
                        case "row":
                            phone.Row(int.Parse(argument));
                            break;
                        case "draw":
                            phone.Draw(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(point => (Point)new PointTypeConverter().ConvertFromInvariantString(point)).ToArray());
                            break;
                        case "answer":
                            phone.Answer(argument);
                            break;
                        case "back":
                            if (!phone.Back())
                            {
                                Console.WriteLine("[phone] back: the app would close");
                            }
                            break;
                        case "quit":
                            return;
                        default:
                            Console.WriteLine(Commands);
                            continue;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("error: " + exception.Message);
                }
                Console.WriteLine(phone.Show());
            }
        }

        /// <summary>Types into the control named by the fewest leading words that name one (placeholders have spaces); the rest is the text.</summary>
        static void Type(Xamarin.Forms.Platform.Android.Phone phone, string[] words)
        {
            for (int count = 1; ; count++)
            {
                try
                {
                    phone.Type(string.Join(" ", words.Take(count)), string.Join(" ", words.Skip(count)));
                    return;
                }
                catch (KeyNotFoundException) when (count < words.Length)
                {
                }
            }
        }
    }
}
