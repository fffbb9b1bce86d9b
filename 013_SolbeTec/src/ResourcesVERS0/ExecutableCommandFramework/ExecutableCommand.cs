using System;
using System.Collections.Generic;

namespace SolbeTec.Resources.ExecutableCommandFramework
{
    /// <summary>One step of a job that changes files, with the text that says what it does.</summary>
    public interface IExecutableCommand
    {
        string Description { get; }
        void Execute();
    }

    public sealed class ExecutableCommand : IExecutableCommand
    {
        private readonly Action mAction;

        public string Description { get; }

        private ExecutableCommand(string _description, Action _action)
        {
            Description = _description;
            mAction = _action;
        }

        public static IExecutableCommand Of(string _description, Action _action) => new ExecutableCommand(_description, _action);

        public void Execute() => mAction();

        public override string ToString() => Description;
    }

    /// <summary>Runs commands in order; the first that throws stops the sequence, its description added to the error.</summary>
    public static class Runner
    {
        public static void RunSequence(IEnumerable<IExecutableCommand> _commands)
        {
            foreach (var command in _commands)
            {
                try
                {
                    command.Execute();
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException($"{command.Description} failed: {e.Message}", e);
                }
            }
        }
    }
}
