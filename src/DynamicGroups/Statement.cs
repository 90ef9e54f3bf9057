using System;
using System.Collections.Generic;


namespace DalleRex.DataBaseLibrary.DynamicGroups
{
    /// <summary>
    /// Represents a basic grouping operation type
    /// </summary>
    public class StatementOperation
    {
        private BasicOperationType m_operation;
        private Statement m_statement;

        /// <summary>
        /// The operation that is applied to the statement
        /// </summary>
        public BasicOperationType BasicOperation
        {
            get
            {
                return m_operation;
            }
            set
            {
                m_operation = value;
            }
        }
        /// <summary>
        /// The statement which has the operation applied to it.
        /// </summary>
        public Statement Statement
        {
            get
            {
                return m_statement;
            }
            // The statement is fixed once the operation is built, but the AND/OR type can still be
            // changed.
            private set
            {
                m_statement = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatementOperation"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="statement">The statement.</param>
        public StatementOperation(BasicOperationType operation, Statement statement)
        {
            BasicOperation = operation;
            Statement = statement;
        }
    }

    /// <summary>
    /// Represents a field and its value
    /// </summary>
    public class FieldValue
    {
        private Field m_field;
        private string m_value;

        /// <summary>
        /// Gets or sets the field of the value object
        /// </summary>
        public Field Field
        {
            get
            {
                return m_field;
            }
            set
            {
                m_field = value;
            }
        }
        /// <summary>
        /// Gets or sets the value of the value object
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldValue"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        public FieldValue(Field field, string value)
        {
            Field = field;
            Value = value;
        }
    }

    /// <summary>
    /// A Statement class used when creating statements for filtering groups.
    /// </summary>
    public class Statement
    {
        private Field m_field;
        private Operation m_operation;
        private string m_criteria;

        /// <summary>
        /// Gets the statements to be checekd against the this statements result.
        /// </summary>
        /// <value>The right hand statements.</value>
        public IList<StatementOperation> RightHandStatements
        {
            get
            {
                // The collection is returned read-only so that callers must go through AndAlso,
                // OrElse and RemoveStatement to add or remove items.
                return m_righthandstatements.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the chilren statements of this statement.
        /// </summary>
        /// <value>The child statements.</value>
        public IList<StatementOperation> ChildStatements
        {
            get
            {
                return m_childstatements.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the selected field.
        /// </summary>
        /// <value>The selected field.</value>
        public Field SelectedField
        {
            get
            {
                return m_field;
            }
            set
            {
                m_field = value;
            }
        }
        /// <summary>
        /// Gets or sets the selected operation.
        /// </summary>
        /// <value>The selected operation.</value>
        public Operation SelectedOperation
        {
            get
            {
                return m_operation;
            }
            set
            {
                m_operation = value;
            }
        }
        /// <summary>
        /// Gets or sets the criteria.
        /// </summary>
        /// <value>The criteria.</value>
        public string Criteria
        {
            get
            {
                return m_criteria;
            }
            set
            {
                m_criteria = value;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value><c>true</c> if this instance has children; otherwise, <c>false</c>.</value>
        public bool HasChildren
        {
            get
            {
                return (m_childstatements.Count > 0);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Statement"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="op">The op.</param>
        /// <param name="criteria">The criteria.</param>
        public Statement(Field field, Operation op, string criteria)
            : this(field, op, criteria, null, BasicOperationType.None)
        {
        }

        /// <summary>
        /// Creates a deep copy of the this statement.
        /// </summary>
        /// <returns></returns>
        public Statement DeepCopy()
        {
            // The field, operation and criteria objects are shared with the copy, not cloned. Only
            // the statement tree is duplicated.
            Statement newState = new Statement(this.SelectedField, this.SelectedOperation, this.Criteria);

            // Children are copied before right-hand statements so that each list keeps its order.
            // Entries whose type is neither And nor Or are left out of the copy.
            foreach(StatementOperation childStateOp in m_childstatements)
            {
                if (childStateOp.BasicOperation == BasicOperationType.And)
                {
                    newState.AndAlso(childStateOp.Statement.DeepCopy(), true);
                }
                else if (childStateOp.BasicOperation == BasicOperationType.Or)
                {
                    newState.OrElse(childStateOp.Statement.DeepCopy(), true);
                }
            }

            foreach (StatementOperation righthandStateOp in m_righthandstatements)
            {
                if (righthandStateOp.BasicOperation == BasicOperationType.And)
                {
                    newState.AndAlso(righthandStateOp.Statement.DeepCopy());
                }
                else if (righthandStateOp.BasicOperation == BasicOperationType.Or)
                {
                    newState.OrElse(righthandStateOp.Statement.DeepCopy());
                }
            }

            return newState;
        }

        /// <summary>
        /// Concatenates the specified right hand statement with the current statement using a non grouped and operator.
        /// </summary>
        /// <param name="righthand">The righthand statement.</param>
        public void AndAlso(Statement righthand)
        {
            AndAlso(righthand, false);
        }

        /// <summary>
        /// Concatenates the specified right hand statement with the current statement using a non grouped and operator.
        /// </summary>
        /// <param name="righthand">The righthand statement.</param>
        /// <param name="isChild">if set to <c>true</c> will concatenate the statement the child statements collection.</param>
        public void AndAlso(Statement righthand, bool isChild)
        {
            if (isChild)
            {
                m_childstatements.Add(new StatementOperation(BasicOperationType.And, righthand));
            }
            else
            {
                m_righthandstatements.Add(new StatementOperation(BasicOperationType.And, righthand));
            }
        }

        /// <summary>
        /// Concatenates the specified right hand statement with the current statement using a non grouped or operator.
        /// </summary>
        /// <param name="righthand">The righthand statement.</param>
        public void OrElse(Statement righthand)
        {
            OrElse(righthand, false);
        }
        
        /// <summary>
        /// Concatenates the specified right hand statement with the current statement using a non grouped or operator.
        /// </summary>
        /// <param name="righthand">The righthand statement.</param>
        /// <param name="isChild">if set to <c>true</c> will concatenate the statement the child statements collection.</param>
        public void OrElse(Statement righthand, bool isChild)
        {
            if (isChild)
            {
                m_childstatements.Add(new StatementOperation(BasicOperationType.Or, righthand));
            }
            else
            {
                m_righthandstatements.Add(new StatementOperation(BasicOperationType.Or, righthand));
            }
        }

        /// <summary>
        /// Removes the specified statement from this statements right hand statements collection.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns></returns>
        public bool RemoveStatement(Statement statement)
        {
            bool success = false;
            // The search uses reference equality, matches only the first hit, and looks only at
            // this level. Children are searched first, and right-hand statements are searched only
            // if no child matches. Nested statements are not searched.
            StatementOperation stateOp = m_childstatements.Find(delegate(StatementOperation childOp) { return childOp.Statement == statement; });
            if (stateOp != null)
            {
                success = m_childstatements.Remove(stateOp);
            }
            else
            {
                stateOp = m_righthandstatements.Find(delegate(StatementOperation rightHandOp) { return rightHandOp.Statement == statement; });
                if (stateOp != null)
                {
                    success = m_righthandstatements.Remove(stateOp);
                }
            }

            return success;
        }

        /// <summary>
        /// Executes this statement and all child statements.
        /// </summary>
        /// <param name="values">The values collection to check the results against.</param>
        /// <param name="result">The result of the execution.</param>
        /// <returns>True if executed successfully. False if executed unsuccessfully.</returns>
        public bool ExecuteStatement(List<FieldValue> values, out bool result)
        {
            // success is always true, so callers can depend only on result.
            bool success = true;
            bool thisresult = RunThisStatement(values);

            // The children are folded into this statement's own result first. That combined value
            // is then folded with the right-hand statements, which gives the children the effect
            // of parentheses. For example, with A false, child OR B true and right-hand AND C
            // false: A OR B gives true, and then AND C gives false.
            thisresult = CheckStatements(values, thisresult, m_childstatements);
            thisresult = CheckStatements(values, thisresult, m_righthandstatements);

            result = thisresult;
            return success;
        }

        /// <summary>
        /// Checks the statements.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="currentresult">if set to <c>true</c> [currentresult].</param>
        /// <param name="statements">The statements.</param>
        /// <returns></returns>
        private bool CheckStatements(List<FieldValue> values, bool currentresult, List<StatementOperation> statements)
        {
            // The statements are evaluated strictly left to right with no precedence. Each one
            // folds into the running result, so "x OR y AND z" behaves as "(x OR y) AND z".
            if (statements.Count > 0)
            {
                statements.ForEach(delegate(StatementOperation statementOp)
                {
                    if (statementOp.BasicOperation == BasicOperationType.And)
                    {
                        //If the result is already false then don't do AND check, everyting 
                        //should be false when ant false is encounted.
                        if (!currentresult)
                        {
                            // This short-circuits the AND, so the right-hand statement's whole
                            // subtree is not evaluated.
                            return;
                        }

                        bool resultRightHand = false;
                        statementOp.Statement.ExecuteStatement(values, out resultRightHand);
                        if (!resultRightHand)
                        {
                            currentresult = false;
                        }
                    }
                    else if (statementOp.BasicOperation == BasicOperationType.Or)
                    {
                        // The OR statement is always evaluated, even when the result is already
                        // true, and its result is used only when the running result is false.
                        bool resultRightHand = false;
                        statementOp.Statement.ExecuteStatement(values, out resultRightHand);
                        if (!currentresult)
                        {
                            currentresult = resultRightHand;
                        }
                    }
                    return;
                }
                    );
            }
            return currentresult;
        }

        /// <summary>
        /// Runs this statement.
        /// </summary>
        /// <param name="values">The list of values that are compared to the critera.</param>
        /// <returns>True if the valuda areconsistent with the criteria. False if they are not.</returns>
        private bool RunThisStatement(List<FieldValue> values)
        {
            bool result = false;
            // The field is matched with Equals. A field that is missing from values makes this
            // statement false, even when the operation is inverted.
            FieldValue fieldValue = values.Find(delegate(FieldValue fieldValuePair) {return this.SelectedField.Equals(fieldValuePair.Field); });
            if (fieldValue != null)
            {
                result = RunOperation(fieldValue);
            }
            return result;
        }

        /// <summary>
        /// Runs the operation with its criteria.
        /// </summary>
        /// <param name="value">The value to compare to the criteria.</param>
        /// <returns>True if the valuda areconsistent with the criteria. False if they are not.</returns>
        private bool RunOperation(FieldValue value)
        {
            bool result = false;
            // Comparisons are the ordinal or culture-sensitive string defaults and are
            // case-sensitive. An operation type not listed here gives false.
            switch (SelectedOperation.OperationType)
            {
                case OperationType.Contains:
                {
                    result = SelectedOperation.InverseOperation ? !value.Value.Contains(Criteria) : value.Value.Contains(Criteria);
                }
                break;
                case OperationType.EndsWith:
                {
                    result = SelectedOperation.InverseOperation ? !value.Value.EndsWith(Criteria) : value.Value.EndsWith(Criteria);
                }
                break;
                case OperationType.Equals:
                {
                    result = SelectedOperation.InverseOperation ? !value.Value.Equals(Criteria) : value.Value.Equals(Criteria);
                }
                break;
                case OperationType.IsEmpty:
                {
                    // IsEmpty compares against "" only, so a null value is neither empty nor
                    // non-empty here, and whitespace counts as not empty.
                    result = SelectedOperation.InverseOperation ? (value.Value != "") : (value.Value == "");
                }
                break;
                case OperationType.StartsWith:
                {
                    result = SelectedOperation.InverseOperation ? !value.Value.StartsWith(Criteria) : value.Value.StartsWith(Criteria);
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Converts this statement into a human readable string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string expression = "";

            // A statement with children is wrapped in parentheses. The first child is also opened
            // with "(* ", and the group is closed with " *))". For example: "(Name.Equals(x) AND
            // (* Name.Contains(y) *))".
            if (m_childstatements.Count > 0)
            {
                expression += "(";
            }

            expression += this.SelectedField.FieldType;
            expression += "." + this.SelectedOperation.OperationType;
            expression += "(" + Criteria + ")";

            m_childstatements.ForEach(delegate(StatementOperation statementOp)
            {
                expression = expression + " " + statementOp.BasicOperation.ToString().ToUpper() + " ";
                if (m_childstatements.IndexOf(statementOp) == 0)
                {
                    expression += "(* ";
                }
                expression += statementOp.Statement.ToString();
            });

            if (m_childstatements.Count > 0)
            {
                expression += " *))";
            }

            // Right-hand statements come after the closing bracket, so they apply to the whole
            // group.
            m_righthandstatements.ForEach(delegate(StatementOperation statementOp) { expression = expression + " " + statementOp.BasicOperation.ToString().ToUpper() + " " + statementOp.Statement.ToString(); });
            return expression;
        }

        private List<StatementOperation> m_righthandstatements = new List<StatementOperation>();
        private List<StatementOperation> m_childstatements = new List<StatementOperation>();
        /// <summary>
        /// Initializes a new instance of the <see cref="Statement"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="op">The op.</param>
        /// <param name="criteria">The criteria.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="basicOp">The basic op.</param>
        internal Statement(Field field, Operation op, string criteria, Statement parent, BasicOperationType basicOp)
        {
            this.SelectedField = field;
            this.SelectedOperation = op;
            this.Criteria = criteria;
        }
    }
}
