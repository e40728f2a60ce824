using System;
using CommandLib;
using Xunit;

namespace ProgramTests
{
    public class CommandTests
    {
        public class GreetCommand : Command
        {
            public string Text { get; }

            public GreetCommand(string who, int times)
            {
                Text = string.Concat(System.Linq.Enumerable.Repeat(who, times));
            }

            public override void Do()
            { }
        }

        [Fact]
        public void Command_HasIdAndName_AndWorksWithState()
        {
            var first = new GreetCommand("a", 1);
            var second = new GreetCommand("b", 1);
            Assert.Equal("GreetCommand", first.Name);
            Assert.StartsWith("GreetCommand_", first.Id);
            Assert.NotEqual(first.Id, second.Id);

            first["test:greet"] = second;
            Assert.Same(second, first.Get<GreetCommand>("test:greet"));
            Assert.Contains(second, first.GetAll<GreetCommand>());
            Assert.Throws<Exception>(() => State.Instance.Get<string>("test:greet"));

            State.Instance["test:greet"] = null;
            Assert.Null(State.Instance.Get<GreetCommand>("test:greet"));
            Assert.Null(State.Instance.Get<GreetCommand>(""));
        }

        [Fact]
        public void CommandCreators_CreateByTypeNameWithCtorArgs()
        {
            var created = (GreetCommand)CommandCreator.GetObjCreator(typeof(GreetCommand))("x", 3);
            Assert.Equal("xxx", created.Text);

            var factory = new MultipleCommandCreator(typeof(GreetCommand).Assembly);
            Assert.Equal("yy", ((GreetCommand)factory.CreateCommand("Greet", "y", 2)).Text);
            Assert.Null(factory.CreateCommand("NoSuchCommand"));

            Assert.True(typeof(GreetCommand).InheritsFrom(typeof(ICommand)));
            Assert.True(typeof(GreetCommand).InheritsFrom(typeof(Command)));
            Assert.False(typeof(string).InheritsFrom(typeof(Command)));
        }
    }
}
