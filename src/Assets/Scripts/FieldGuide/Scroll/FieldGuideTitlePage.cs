namespace Zalrevia.FieldGuide {
public sealed class FieldGuideTitlePage : FieldGuidePages {

}
}
