/*
 * Subclass of AntDesign's UploadFileItem that adds no members.
 */
using AntDesign;

namespace Oblalix.Web.UI;

public class MyUploadFileItem : UploadFileItem
{


}
