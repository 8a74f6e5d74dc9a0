/*
 * Reference-counts nested Enter and Leave calls under one lock, so enterAction runs only when the
 * count leaves zero and leaveAction only when it returns to zero.
 */
namespace Lumisoft.Business;

internal sealed class ActionScope
{
    private readonly Func<bool> enterAction;
    private readonly Func<bool> leaveAction;

    private int counter;

    public int NestingLevel
    {
        get
        {
            using var scope = locker.EnterScope();
            return counter;
        }
    }

    private readonly Lock locker = new();

    public ActionScope(Func<bool> enterAction, Func<bool> leaveAction)
    {
        this.enterAction = enterAction;
        this.leaveAction = leaveAction;
    }

    public bool Enter()
    {
        using var scope = locker.EnterScope();
        // If enterAction returns false, the count stays at zero and a later Enter tries it again.
        if (counter == 0)
        {
            if (enterAction())
            {
                counter++;
                return true;
            }
            return false;
        }

        counter++;
        return true;
    }

    public bool Leave()
    {
        using var scope = locker.EnterScope();
        switch (counter)
        {
            case 0:
                return true;

            // A failed leaveAction falls through to default, which still drops the count to zero
            // but returns false.
            case 1 when leaveAction():
                counter--;
                return true;

            default:
                counter--;
                return counter > 0;
        }
    }
}
