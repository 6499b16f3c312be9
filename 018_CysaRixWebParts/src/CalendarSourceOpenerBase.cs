/*
 * Holds an error message and a validity flag for calendar source openers. Each starts valid with
 * an empty message, and derived classes update both in their Validate implementation.
 */
namespace CysaRix.WebParts
{
    internal abstract class CalendarSourceOpenerBase
    {
        private string _errorMesssage = "";
        private bool _valid = true;

        public virtual string ErrorMesssage
        {
            get { return _errorMesssage; }
            protected set { _errorMesssage = value; }
        }

        public virtual bool IsValid
        {
            get { return _valid; }
            protected set { _valid = value; }
        }

        public abstract void Validate();
    }
}
