// Element type of the annotation lists of ModelTable and ModelField (nothing reads or creates one).
internal class Annotation
{
}
