/*
 * Declares the title page as a sealed FieldGuidePages subclass that adds no members.
 */
namespace Evo.FieldGuide {
public sealed class FieldGuideTitlePage : FieldGuidePages {

}
}
