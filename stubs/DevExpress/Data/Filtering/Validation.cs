// Stand-in for DevExpress (DevExpress.Data.Filtering.Helpers): the criteria validator that walks a criteria tree and
// collects errors - unknown properties by default; subclasses add their own checks in the Visit methods.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering.Helpers
{
    public class CriteriaValidatorError
    {
        public CriteriaValidatorError(string text) { Text = text; }

        public string Text { get; }

        public override string ToString() => Text;
    }

    public abstract class ErrorsEvaluatorCriteriaValidator
    {
        readonly IEnumerable<IBoundProperty> properties;
        protected readonly List<CriteriaValidatorError> errors = new List<CriteriaValidatorError>();

        protected ErrorsEvaluatorCriteriaValidator(IEnumerable<IBoundProperty> properties)
        {
            this.properties = properties ?? Enumerable.Empty<IBoundProperty>();
        }

        public int Count => errors.Count;
        public IList<CriteriaValidatorError> Errors => errors;

        protected virtual string InvalidPropertyMessage => "The property '{0}' does not exist.";

        public void Validate(CriteriaOperator criteria)
        {
            switch (criteria)
            {
                case null: return;
                case BetweenOperator between: Visit(between); break;
                case BinaryOperator binary: Visit(binary); break;
                case UnaryOperator unary: Visit(unary); break;
                case InOperator inOperator: Visit(inOperator); break;
                case GroupOperator group: Visit(group); break;
                case FunctionOperator function: Visit(function); break;
                case OperandProperty property: Visit(property); break;
                case AggregateOperand aggregate: Visit(aggregate); break;
                case OperandValue value: Visit(value); break;
            }
        }

        public void Validate(IEnumerable<CriteriaOperator> operands)
        {
            foreach (var operand in operands)
                Validate(operand);
        }

        public virtual void Visit(BetweenOperator theOperator)
        {
            Validate(theOperator.TestExpression);
            Validate(theOperator.BeginExpression);
            Validate(theOperator.EndExpression);
        }

        public virtual void Visit(BinaryOperator theOperator)
        {
            Validate(theOperator.LeftOperand);
            Validate(theOperator.RightOperand);
        }

        public virtual void Visit(UnaryOperator theOperator) => Validate(theOperator.Operand);

        public virtual void Visit(InOperator theOperator)
        {
            Validate(theOperator.LeftOperand);
            Validate(theOperator.Operands);
        }

        public virtual void Visit(GroupOperator theOperator) => Validate(theOperator.Operands);

        public virtual void Visit(OperandValue theOperand) { }

        public virtual void Visit(FunctionOperator theOperator) => Validate(theOperator.Operands);

        public virtual void Visit(OperandProperty theOperand)
        {
            if (!properties.Any(p => string.Equals(p.Name, theOperand.PropertyName, StringComparison.Ordinal)))
                errors.Add(new CriteriaValidatorError(string.Format(InvalidPropertyMessage, theOperand.PropertyName)));
        }

        public virtual void Visit(AggregateOperand theOperand)
        {
            if (!theOperand.IsTopLevel)
                Visit(theOperand.CollectionProperty);
        }
    }
}
