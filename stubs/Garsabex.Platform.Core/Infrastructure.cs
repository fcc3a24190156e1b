/*
 * Stand-in for the banking platform's transaction infrastructure: a transaction is a set of steps
 * under rising numbers, and a transaction manager runs them in that order over one session and one
 * configuration.
 */
using System.Collections.Generic;

namespace Garsabex.Platform.Core.Models.Infrastructure
{
    public class Configuration
    {
        public string BackendAddress { get; set; }

        public int Port { get; set; }

        public string SysUsername { get; set; }

        public string SysPassword { get; set; }
    }

    public class Session
    {
        public string TransactionFaultReason { get; set; }
    }

    public abstract class TransctionStep
    {
        public Session Session { get; set; }

        public Configuration Configuration { get; set; }

        public abstract bool RunStep();
    }

    public class Transaction
    {
        private readonly SortedDictionary<int, TransctionStep> steps = new SortedDictionary<int, TransctionStep>();

        public IEnumerable<TransctionStep> Steps => this.steps.Values;

        public void Add(int order, TransctionStep step)
        {
            this.steps.Add(order, step);
        }
    }

    public class TransactionManager
    {
        public Transaction Transaction { get; set; }

        public Session Session { get; set; }

        public Configuration Configuration { get; set; }

        /// <summary>
        /// Runs the steps in ascending order and stops at the first one that fails.
        /// </summary>
        public virtual bool Complete()
        {
            foreach (var step in this.Transaction.Steps)
            {
                step.Session = this.Session;
                step.Configuration = this.Configuration;
                if (!step.RunStep())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
