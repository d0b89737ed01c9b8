/*
 * Holds one table name and field, value and operator triples that a query must all meet.
 * AndCondition appends them in call order, and AndConditions exposes them read-only.
 */
using System.Collections.Generic;

namespace Galvefen.Foundation.Condition
{
    /// <summary>
    /// A select on one table: TableName and the and-conditions every row must meet.
    /// </summary>
    public class Condition
    {
        private readonly List<(string Field, object Value, ConditionOperator Operator)> andConditions = new List<(string Field, object Value, ConditionOperator Operator)>();

        public string TableName { get; set; }

        public IReadOnlyList<(string Field, object Value, ConditionOperator Operator)> AndConditions
        {
            get { return andConditions; }
        }

        public void AndCondition(string field, object value, ConditionOperator op = ConditionOperator.Equal)
        {
            andConditions.Add((field, value, op));
        }
    }

    public enum ConditionOperator
    {
        Equal,
        /// <summary>
        /// EqualTo shares Equal's value, so the two compare equal.
        /// </summary>
        EqualTo = Equal
    }
}
