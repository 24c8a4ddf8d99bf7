// An object that checks its own setup and reports what is missing.
public interface KGFIValidator
{
    KGFMessageList Validate();
}
